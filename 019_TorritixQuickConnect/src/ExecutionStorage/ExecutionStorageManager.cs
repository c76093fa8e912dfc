/*
 * Creates, looks up, lists and deletes per-run execution storages for workflow steps and mappings.
 * Each storage is recorded as a row in a registry table, keyed by its run ids, with its run
 * configuration serialized as XML. Every public method opens its own connection from the provider
 * and disposes of it. Creation builds the storage object in memory first, then has it create its
 * tables and inserts the registry row, both in one transaction. Reads go the other way, rebuilding
 * storages from registry rows. Removal looks a storage up, then drops its tables and deletes its
 * row in one transaction. Storages built here receive the connection provider, not the open
 * connection.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Torritix.QuickConnect.QcDbConnection;
using Torritix.QuickConnect.QcProjects.Tables;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ExecutionStorage
{
    internal class ExecutionStorageManager : IExecutionStorageManager
    {
        /// <summary>
        /// Static, so all instances share them; only their table names and column definitions are
        /// read here.
        /// </summary>
        private static readonly WorkflowStepStoragesTable workflowStepStoragesTable = new WorkflowStepStoragesTable();
        private static readonly MappingExecutionStoragesTable mappingStoragesTable = new MappingExecutionStoragesTable();

        /// <summary>
        /// Source of a fresh connection for each public call; it is also passed to every storage
        /// object built here.
        /// </summary>
        private readonly IQcDbConnectionProvider connectionProvider;

        public ExecutionStorageManager(IQcDbConnectionProvider connectionProvider)
        {
            this.connectionProvider = connectionProvider;
        }


        /// <summary>
        /// Returns the in-memory storage only after its tables and registry row have been written;
        /// if that write throws, the caller gets the exception and no storage.
        /// </summary>
        public IWorkflowStepExecutionStorage CreateNewWorkflowStepExecutionStorage(long workflowRunId, long stepRunId, IWorkflowStepRunConfiguration runConfiguration)
        {
            WorkflowStepExecutionStorage storage = CreateWorkflowStepStorageInMemory(workflowRunId, stepRunId, runConfiguration);
            using (IQcDbConnection dbif = this.connectionProvider.CreateDbConnection())
            {
                DbCreateWorkflowStepStorage(storage, dbif);
            }
            return storage;
        }

        /// <summary>
        /// Returns null when no registry row matches both ids.
        /// </summary>
        public IWorkflowStepExecutionStorage GetWorkflowStepExecutionStorage(long workflowRunId, long stepRunId)
        {
            using (IQcDbConnection dbif = this.connectionProvider.CreateDbConnection())
            {
                return DbGetWorkflowStepStorage(workflowRunId, stepRunId, dbif);
            }
        }

        /// <summary>
        /// Counts registry rows matching both the workflow run id and the step run id; any nonzero
        /// count, such as 1 or 2, yields true.
        /// </summary>
        public bool IsWorkflowStepExecutionStorageExists(long workflowRunId, long stepRunId)
        {
            EqualColumnFilter[] filter = new EqualColumnFilter[] {
                new EqualColumnFilter(WorkflowStepStoragesTable.WorkflowRunIdColumn, workflowRunId),
                new EqualColumnFilter(WorkflowStepStoragesTable.StepRunIdColumn, stepRunId)};
            using (IQcDbConnection dbif = this.connectionProvider.CreateDbConnection())
            {
                return (0 == dbif.SelectCount(workflowStepStoragesTable.TableName, filter)) ? false : true;
            }
        }

        /// <summary>
        /// Because this is an iterator, the connection opens only when enumeration starts. It stays
        /// open until the loop ends or the enumerator is disposed. Stopping early, for instance
        /// with First(), still closes it through the using block.
        /// </summary>
        public IEnumerable<IWorkflowStepExecutionStorage> EnumerateAllWorkflowStepExecutionStorages()
        {
            using (IQcDbConnection dbConnection = this.connectionProvider.CreateDbConnection())
            {
                foreach (IDataRecord record in dbConnection.Select(workflowStepStoragesTable.TableName))
                {
                    yield return CreateWorkflowStepStorageInMemory(record);
                }
            }
        }

        /// <summary>
        /// Absent storages are skipped without error; the lookup and the removal share one
        /// connection.
        /// </summary>
        public void RemoveWorkflowStepExecutionStorage(long workflowRunId, long stepRunId)
        {
            using (IQcDbConnection dbif = this.connectionProvider.CreateDbConnection())
            {
                WorkflowStepExecutionStorage storage = DbGetWorkflowStepStorage(workflowRunId, stepRunId, dbif);
                if (storage != null)
                {
                    DbRemoveWorkflowStepStorage(storage, dbif);
                }
            }
        }

        /// <summary>
        /// Same sequence as the workflow step case: build in memory, then persist tables and
        /// registry row, then return.
        /// </summary>
        public IMappingExecutionStorage CreateNewMappingExecutionStorage(long runId, IMappingRunConfiguration runConfiguration)
        {
            MappingExecutionStorage storage = CreateMappingStorageInMemory(runId, runConfiguration);
            using (IQcDbConnection dbif = this.connectionProvider.CreateDbConnection())
            {
                DbCreateMappingStorage(storage, dbif);
            }
            return storage;
        }

        /// <summary>
        /// Returns null when no registry row has this run id.
        /// </summary>
        public IMappingExecutionStorage GetMappingExecutionStorage(long runId)
        {
            using (IQcDbConnection dbif = this.connectionProvider.CreateDbConnection())
            {
                return DbGetMappingStorage(runId, dbif);
            }
        }

        /// <summary>
        /// A mapping storage is keyed by the run id alone, so one filter suffices.
        /// </summary>
        public bool IsMappingExecutionStorageExists(long runId)
        {
            using (IQcDbConnection dbif = this.connectionProvider.CreateDbConnection())
            {
                return (0 == dbif.SelectCount(mappingStoragesTable.TableName, 
                            new EqualColumnFilter(MappingExecutionStoragesTable.RunIdColumn, runId))) ? false : true;
            }
        }

        /// <summary>
        /// Lazy like the workflow step enumeration: the connection lives exactly as long as the
        /// enumeration.
        /// </summary>
        public IEnumerable<IMappingExecutionStorage> EnumerateAllMappingExecutionStorages()
        {
            using (IQcDbConnection dbConnection = this.connectionProvider.CreateDbConnection())
            {
                foreach (IDataRecord record in dbConnection.Select(mappingStoragesTable.TableName))
                {
                    yield return CreateMappingStorageInMemory(record);
                }
            }
        }

        /// <summary>
        /// Does nothing when no storage has this run id.
        /// </summary>
        public void RemoveMappingExecutionStorage(long runId)
        {
            using (IQcDbConnection dbif = this.connectionProvider.CreateDbConnection())
            {
                MappingExecutionStorage storage = DbGetMappingStorage(runId, dbif);
                if (storage != null)
                {
                    DbRemoveMappingStorage(storage, dbif);
                }
            }
        }




        /* Private methods */

        private WorkflowStepExecutionStorage DbGetWorkflowStepStorage(long workflowRunId, long stepRunId, IQcDbConnection dbif)
        {
            // Both filters must match. If several rows match, only the first one the select
            // returns is used; with none, FirstOrDefault gives null.
            EqualColumnFilter[] filter = new EqualColumnFilter[] {
                new EqualColumnFilter(WorkflowStepStoragesTable.WorkflowRunIdColumn, workflowRunId),
                new EqualColumnFilter(WorkflowStepStoragesTable.StepRunIdColumn, stepRunId)};
            // The method group resolves to the IDataRecord overload, so each row is deserialized
            // into a storage object.
            return dbif.Select(workflowStepStoragesTable.TableName, filter).Select(CreateWorkflowStepStorageInMemory).FirstOrDefault();
        }

        private void DbCreateWorkflowStepStorage(WorkflowStepExecutionStorage storage, IQcDbConnection dbif)
        {
            // Table creation and the registry insert share one transaction, and Commit is reached
            // only after both succeed. An exception before Commit leaves the transaction disposed
            // without being committed.
            using (IQcDbTransaction transaction = dbif.BeginTransaction())
            {
                storage.CreateTables(dbif);

                TableRecord record = new TableRecord(workflowStepStoragesTable.Columns);
                record.SetColumnValue(WorkflowStepStoragesTable.WorkflowRunIdColumn, storage.WorkflowRunId);
                record.SetColumnValue(WorkflowStepStoragesTable.StepRunIdColumn, storage.StepRunId);
                // The stored XML is always a WorkflowStepRunConfigurationImpl, matching the type
                // read back when rows are turned into storages; any other implementation is first
                // passed to that type's constructor.
                WorkflowStepRunConfigurationImpl srcRunConfiguration = (storage.RunConfiguration is WorkflowStepRunConfigurationImpl)
                                                                        ? storage.RunConfiguration as WorkflowStepRunConfigurationImpl
                                                                        : new WorkflowStepRunConfigurationImpl(storage.RunConfiguration);
                record.SetColumnValue(WorkflowStepStoragesTable.RunConfigurationColumn, XmlTools.GetXmlRepresentation(srcRunConfiguration));

                dbif.InsertTableRecord(workflowStepStoragesTable.TableName, record);
                transaction.Commit();
            }
        }

        private void DbRemoveWorkflowStepStorage(WorkflowStepExecutionStorage storage, IQcDbConnection dbif)
        {
            // The storage drops its own tables first; then its registry row is deleted by the same
            // two ids, all before Commit.
            using (IQcDbTransaction transaction = dbif.BeginTransaction())
            {
                storage.DropTables(dbif);

                EqualColumnFilter[] filter = new EqualColumnFilter[] {
                    new EqualColumnFilter(WorkflowStepStoragesTable.WorkflowRunIdColumn, storage.WorkflowRunId),
                    new EqualColumnFilter(WorkflowStepStoragesTable.StepRunIdColumn, storage.StepRunId)};
                dbif.DeleteFrom(workflowStepStoragesTable.TableName, filter);

                transaction.Commit();
            }
        }

        private WorkflowStepExecutionStorage CreateWorkflowStepStorageInMemory(IDataRecord record)
        {
            // These are direct casts: the columns must hold a boxed long and a string, so a DBNull
            // or a boxed int would throw InvalidCastException.
            long workflowRunId = (long)record[WorkflowStepStoragesTable.WorkflowRunIdColumn.Name];
            long stepRunId = (long)record[WorkflowStepStoragesTable.StepRunIdColumn.Name];
            string runConfigurationStr = (string)record[WorkflowStepStoragesTable.RunConfigurationColumn.Name];
            // Deserializes into the same concrete type that DbCreateWorkflowStepStorage
            // serialized.
            WorkflowStepRunConfigurationImpl runConfiguration = XmlTools.CreateFromXmlString<WorkflowStepRunConfigurationImpl>(runConfigurationStr);

            return CreateWorkflowStepStorageInMemory(workflowRunId, stepRunId, runConfiguration);
        }

        private WorkflowStepExecutionStorage CreateWorkflowStepStorageInMemory(long workflowRunId, long stepRunId, IWorkflowStepRunConfiguration runConfiguration)
        {
            // Only constructs the object; nothing reaches the database until
            // DbCreateWorkflowStepStorage runs.
            WorkflowStepExecutionStorage storage = new WorkflowStepExecutionStorage(workflowRunId, stepRunId, runConfiguration, connectionProvider);
            return storage;
        }


        private MappingExecutionStorage DbGetMappingStorage(long runId, IQcDbConnection dbif)
        {
            // As with workflow steps, the first matching row wins, and null is returned when none
            // matches.
            return dbif.Select(mappingStoragesTable.TableName,
                    new EqualColumnFilter(MappingExecutionStoragesTable.RunIdColumn, runId)).Select(CreateMappingStorageInMemory).FirstOrDefault();
        }

        private void DbCreateMappingStorage(MappingExecutionStorage storage, IQcDbConnection dbif)
        {
            using (IQcDbTransaction transaction = dbif.BeginTransaction())
            {
                storage.CreateTables(dbif);

                TableRecord record = new TableRecord(mappingStoragesTable.Columns);
                record.SetColumnValue(MappingExecutionStoragesTable.RunIdColumn, storage.RunId);
                // Normalizes to MappingRunConfigurationImpl so the XML written here can be read
                // back by CreateFromXmlString<MappingRunConfigurationImpl>.
                MappingRunConfigurationImpl srcRunConfiguration = (storage.RunConfiguration is MappingRunConfigurationImpl)
                                                                    ? storage.RunConfiguration as MappingRunConfigurationImpl
                                                                    : new MappingRunConfigurationImpl(storage.RunConfiguration);
                record.SetColumnValue(MappingExecutionStoragesTable.RunConfigurationColumn, XmlTools.GetXmlRepresentation(srcRunConfiguration));

                dbif.InsertTableRecord(mappingStoragesTable.TableName, record);
                transaction.Commit();
            }
        }

        private void DbRemoveMappingStorage(MappingExecutionStorage storage, IQcDbConnection dbif)
        {
            using (IQcDbTransaction transaction = dbif.BeginTransaction())
            {
                // Tables go first, then the registry row keyed by run id, inside one transaction.
                storage.DropTables(dbif);

                EqualColumnFilter filter = new EqualColumnFilter(MappingExecutionStoragesTable.RunIdColumn, storage.RunId);
                dbif.DeleteFrom(mappingStoragesTable.TableName, filter);

                transaction.Commit();
            }
        }

        private MappingExecutionStorage CreateMappingStorageInMemory(IDataRecord record)
        {
            // The run id column must hold a boxed long and the configuration a string, or the
            // casts throw.
            long runId = (long)record[MappingExecutionStoragesTable.RunIdColumn.Name];
            string runConfigurationStr = (string)record[MappingExecutionStoragesTable.RunConfigurationColumn.Name];
            MappingRunConfigurationImpl runConfiguration = XmlTools.CreateFromXmlString<MappingRunConfigurationImpl>(runConfigurationStr);
            return CreateMappingStorageInMemory(runId, runConfiguration);
        }

        private MappingExecutionStorage CreateMappingStorageInMemory(long runId, IMappingRunConfiguration runConfiguration)
        {
            // In-memory only; the storage is persisted by DbCreateMappingStorage.
            MappingExecutionStorage storage = new MappingExecutionStorage(runId, runConfiguration, connectionProvider);
            return storage;
        }

    }
}
