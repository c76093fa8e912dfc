/*
 * Keeps a registry of per-run execution storages: workflow-step storages keyed by a workflow run
 * id and a step run id, and mapping storages keyed by a run id. Creating a storage first builds
 * the in-memory object. Then, in one transaction, the storage creates its own tables and a
 * registry row is inserted holding its run configuration as XML. Lookups and enumeration rebuild
 * storage objects from registry rows. Removal loads the storage first so it can drop its tables
 * before its row is deleted. Each public method opens its own connection from the shared provider.
 */
using System.Collections.Generic;

using System.Data;
using System.Linq;
using JalneBex.Common;
using JalneBex.QcDbConnection;
using JalneBex.QcProjects;
using JalneBex.QcProjects.Tables;
using JalneBex.SyncHistory;

namespace JalneBex.ExecutionStorage
{
    internal class ExecutionStorageManager : IExecutionStorageManager
    {
        /// <summary>
        /// The provider is kept here and is also handed to every storage object this manager
        /// builds, so the storages open their connections from the same source.
        /// </summary>
        public ExecutionStorageManager(IQcDbConnectionProvider connectionProvider)
        {
            this.connectionProvider = connectionProvider;
        }

        /// <summary>
        /// The storage is returned only after its tables and registry row have been written. If the
        /// database step throws, the caller gets the exception and no storage object.
        /// </summary>
        public IWorkflowStepExecutionStorage CreateNewWorkflowStepExecutionStorage(long workflowRunId, long stepRunId, IWorkflowStepRunConfiguration runConfiguration)
        {
            var storage = CreateWorkflowStepStorageInMemory(workflowRunId, stepRunId, runConfiguration);
            using (var connection = connectionProvider.CreateDbConnection())
            {
                DbCreateWorkflowStepStorage(storage, connection);
            }
            return storage;
        }

        /// <summary>
        /// Returns null when no registry row matches, since the lookup ends in FirstOrDefault. Each
        /// call builds a new storage object rather than returning a cached one.
        /// </summary>
        public IWorkflowStepExecutionStorage GetWorkflowStepExecutionStorage(long workflowRunId, long stepRunId)
        {
            using (var connection = connectionProvider.CreateDbConnection())
            {
                return DbGetWorkflowStepStorage(workflowRunId, stepRunId, connection);
            }
        }

        /// <summary>
        /// Counts registry rows that match the workflow run id and step run id filters. Any count
        /// other than zero, including more than one, reports true.
        /// </summary>
        public bool IsWorkflowStepExecutionStorageExists(long workflowRunId, long stepRunId)
        {
            var filter = new[]
                             {
                                 new EqualColumnFilter(WorkflowStepStoragesTable.WorkflowRunIdColumn, workflowRunId),
                                 new EqualColumnFilter(WorkflowStepStoragesTable.StepRunIdColumn,     stepRunId)
                             };

            using (var connection = connectionProvider.CreateDbConnection())
            {
                return (0 != connection.SelectCount(workflowStepStoragesTable.TableName, filter));
            }
        }

        /// <summary>
        /// Because this is an iterator, the connection is opened only when enumeration starts. It
        /// stays open until the loop ends or the enumerator is disposed, so callers should finish
        /// or dispose the enumeration. Each row yields a fresh storage whose configuration is
        /// parsed from the stored XML.
        /// </summary>
        public IEnumerable<IWorkflowStepExecutionStorage> EnumerateAllWorkflowStepExecutionStorages()
        {
            using (var connection = connectionProvider.CreateDbConnection())
            {
                foreach (var record in connection.Select(workflowStepStoragesTable.TableName))
                {
                    yield return CreateWorkflowStepStorageInMemory(record);
                }
            }
        }

        /// <summary>
        /// Removing a pair that has no registry row does nothing. Otherwise the same connection
        /// that found the storage is used to drop its tables and delete its row.
        /// </summary>
        public void RemoveWorkflowStepExecutionStorage(long workflowRunId, long stepRunId)
        {
            using (var connection = connectionProvider.CreateDbConnection())
            {
                var workflowStepStorage = DbGetWorkflowStepStorage(workflowRunId, stepRunId, connection);
                if (null != workflowStepStorage)
                {
                    DbRemoveWorkflowStepStorage(workflowStepStorage, connection);
                }
            }
        }

        /// <summary>
        /// Follows the same create sequence as the workflow-step case, keyed by the single run id.
        /// </summary>
        public IMappingExecutionStorage CreateNewMappingExecutionStorage(long runId, IMappingRunConfiguration runConfiguration)
        {
            var storage = CreateMappingStorageInMemory(runId, runConfiguration);
            using (var connection = connectionProvider.CreateDbConnection())
            {
                DbCreateMappingStorage(storage, connection);
            }
            return storage;
        }

        /// <summary>
        /// Returns null when no registry row has this run id.
        /// </summary>
        public IMappingExecutionStorage GetMappingExecutionStorage(long runId)
        {
            using (var connection = connectionProvider.CreateDbConnection())
            {
                return DbGetMappingStorage(runId, connection);
            }
        }

        public bool IsMappingExecutionStorageExists(long runId)
        {
            using (var connection = connectionProvider.CreateDbConnection())
            {
                return 0 != connection.SelectCount(mappingStoragesTable.TableName,
                                                   new EqualColumnFilter(MappingExecutionStoragesTable.RunIdColumn, runId));
            }
        }

        /// <summary>
        /// Like the workflow-step enumeration, the connection lives only as long as the enumeration
        /// does.
        /// </summary>
        public IEnumerable<IMappingExecutionStorage> EnumerateAllMappingExecutionStorages()
        {
            using (var connection = connectionProvider.CreateDbConnection())
            {
                foreach (var record in connection.Select(mappingStoragesTable.TableName))
                {
                    yield return CreateMappingStorageInMemory(record);
                }
            }
        }

        /// <summary>
        /// Removing an unknown run id is a no-op because of the null check below.
        /// </summary>
        public void RemoveMappingExecutionStorage(long runId)
        {
            using (var connection = connectionProvider.CreateDbConnection())
            {
                var mappingStorage = DbGetMappingStorage(runId, connection);

                if (null != mappingStorage)
                {
                    DbRemoveMappingStorage(mappingStorage, connection);
                }
            }
        }

        #region WorkflowStorages

        /// <summary>
        /// If more than one row matches, only the first row the query returns becomes a storage.
        /// The explicit type arguments pick the IDataRecord overload of
        /// CreateWorkflowStepStorageInMemory as the method group.
        /// </summary>
        private WorkflowStepExecutionStorage DbGetWorkflowStepStorage(long workflowRunId, long stepRunId, IQcDbConnection dbConnection)
        {
            var filter = new[]
                             {
                                 new EqualColumnFilter(WorkflowStepStoragesTable.WorkflowRunIdColumn, workflowRunId),
                                 new EqualColumnFilter(WorkflowStepStoragesTable.StepRunIdColumn,     stepRunId)
                             };
            var query = dbConnection.Select(workflowStepStoragesTable.TableName, filter);
            return query.Select<IDataRecord, WorkflowStepExecutionStorage>(CreateWorkflowStepStorageInMemory).FirstOrDefault();
        }

        /// <summary>
        /// The storage creates its tables before the registry row is inserted. Commit is reached
        /// only when both steps succeed, so this method never commits a registry row without having
        /// created its tables first.
        /// </summary>
        private void DbCreateWorkflowStepStorage(WorkflowStepExecutionStorage storage, IQcDbConnection dbConnection)
        {
            using (var trans = dbConnection.BeginTransaction())
            {
                storage.CreateTables(dbConnection);
                var record = new TableRecord(workflowStepStoragesTable.Columns);
                record.SetColumnValue(WorkflowStepStoragesTable.WorkflowRunIdColumn, storage.WorkflowRunId);
                record.SetColumnValue(WorkflowStepStoragesTable.StepRunIdColumn, storage.StepRunId);
                // A configuration of any other IWorkflowStepRunConfiguration type is copied into a
                // WorkflowStepRunConfigurationImpl before serializing, so the XML is written from
                // that type or a subclass of it. CreateWorkflowStepStorageInMemory(IDataRecord)
                // parses the column back into that same type.
                record.SetColumnValue(
                    WorkflowStepStoragesTable.RunConfigurationColumn,
                    XmlTools.GetXmlRepresentation(
                        storage.RunConfiguration is WorkflowStepRunConfigurationImpl
                            ? storage.RunConfiguration as WorkflowStepRunConfigurationImpl
                            : new WorkflowStepRunConfigurationImpl(storage.RunConfiguration)));
                dbConnection.InsertTableRecord(workflowStepStoragesTable.TableName, record);

                trans.Commit();
            }
        }

        /// <summary>
        /// Tables are dropped before the registry row is deleted. Both steps run inside one
        /// transaction, and Commit comes only after both.
        /// </summary>
        private void DbRemoveWorkflowStepStorage(WorkflowStepExecutionStorage storage, IQcDbConnection dbConnection)
        {
            using (var trans = dbConnection.BeginTransaction())
            {
                storage.DropTables(dbConnection);
                var filter = new[]
                                 {
                                     new EqualColumnFilter(WorkflowStepStoragesTable.WorkflowRunIdColumn, storage.WorkflowRunId),
                                     new EqualColumnFilter(WorkflowStepStoragesTable.StepRunIdColumn,     storage.StepRunId)
                                 };
                dbConnection.DeleteFrom(workflowStepStoragesTable.TableName, filter);

                trans.Commit();
            }
        }

        /// <summary>
        /// The unboxing casts require the columns to come back as long and string; a DBNull or
        /// another numeric type throws InvalidCastException. The configuration returned here is the
        /// deserialized Impl, not the object originally passed in at creation.
        /// </summary>
        private WorkflowStepExecutionStorage CreateWorkflowStepStorageInMemory(IDataRecord record)
        {
            var workflowRunId = (long)record[WorkflowStepStoragesTable.WorkflowRunIdColumn.Name];
            var stepRunId = (long)record[WorkflowStepStoragesTable.StepRunIdColumn.Name];
            var runConfigurationXml = (string)record[WorkflowStepStoragesTable.RunConfigurationColumn.Name];
            var runConfiguration = XmlTools.CreateFromXmlString<WorkflowStepRunConfigurationImpl>(runConfigurationXml);
            return CreateWorkflowStepStorageInMemory(workflowRunId, stepRunId, runConfiguration);
        }

        /// <summary>
        /// Both new creations and rows read back go through this method, so both paths give the
        /// storage the manager's connection provider.
        /// </summary>
        private WorkflowStepExecutionStorage CreateWorkflowStepStorageInMemory(long workflowRunId, long stepRunId, IWorkflowStepRunConfiguration runConfiguration)
        {
            var storage = new WorkflowStepExecutionStorage(workflowRunId, stepRunId, runConfiguration, connectionProvider);
            return storage;
        }

        #endregion

        #region MappingStorages

        /// <summary>
        /// Returns the first matching row as a storage, or null when there is none.
        /// </summary>
        private MappingExecutionStorage DbGetMappingStorage(long runId, IQcDbConnection dbConnection)
        {
            var query = dbConnection.Select(mappingStoragesTable.TableName, new EqualColumnFilter(MappingExecutionStoragesTable.RunIdColumn, runId));
            return query.Select<IDataRecord, MappingExecutionStorage>(CreateMappingStorageInMemory).FirstOrDefault();
        }

        /// <summary>
        /// Uses the same order as DbCreateWorkflowStepStorage (tables, then registry row, then
        /// commit). The configuration is normalized to MappingRunConfigurationImpl so it can be
        /// parsed back as that type.
        /// </summary>
        private void DbCreateMappingStorage(MappingExecutionStorage storage, IQcDbConnection dbConnection)
        {
            using (var trans = dbConnection.BeginTransaction())
            {
                storage.CreateTables(dbConnection);
                var record = new TableRecord(mappingStoragesTable.Columns);
                record.SetColumnValue(MappingExecutionStoragesTable.RunIdColumn, storage.RunId);
                record.SetColumnValue(
                    MappingExecutionStoragesTable.RunConfigurationColumn,
                    XmlTools.GetXmlRepresentation(
                        storage.RunConfiguration is MappingRunConfigurationImpl
                            ? storage.RunConfiguration as MappingRunConfigurationImpl
                            : new MappingRunConfigurationImpl(storage.RunConfiguration)));

                dbConnection.InsertTableRecord(mappingStoragesTable.TableName, record);

                trans.Commit();
            }
        }

        /// <summary>
        /// Drops the storage's tables and then deletes its registry row, committing only after
        /// both.
        /// </summary>
        private void DbRemoveMappingStorage(MappingExecutionStorage storage, IQcDbConnection dbConnection)
        {
            using (var trans = dbConnection.BeginTransaction())
            {
                storage.DropTables(dbConnection);
                var filter = new EqualColumnFilter(MappingExecutionStoragesTable.RunIdColumn, storage.RunId);
                dbConnection.DeleteFrom(mappingStoragesTable.TableName, filter);

                trans.Commit();
            }
        }

        /// <summary>
        /// The same unboxing rules apply: run id must be a long and the configuration a string.
        /// </summary>
        private MappingExecutionStorage CreateMappingStorageInMemory(IDataRecord record)
        {
            var runId = (long)record[MappingExecutionStoragesTable.RunIdColumn.Name];
            var runConfigurationXml = (string)record[MappingExecutionStoragesTable.RunConfigurationColumn.Name];
            var runConfiguration = XmlTools.CreateFromXmlString<MappingRunConfigurationImpl>(runConfigurationXml);
            return CreateMappingStorageInMemory(runId, runConfiguration);
        }

        private MappingExecutionStorage CreateMappingStorageInMemory(long runId, IMappingRunConfiguration runConfiguration)
        {
            var storage = new MappingExecutionStorage(runId, runConfiguration, connectionProvider);
            return storage;
        }

        #endregion

        private readonly IQcDbConnectionProvider connectionProvider;

        /// <summary>
        /// These table descriptors are static, so they are created once and shared by all manager
        /// instances. Only their table names and column sets are read here.
        /// </summary>
        private static readonly WorkflowStepStoragesTable workflowStepStoragesTable = new WorkflowStepStoragesTable();
        private static readonly MappingExecutionStoragesTable mappingStoragesTable = new MappingExecutionStoragesTable();
    }
}
