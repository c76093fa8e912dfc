/*
 * Manages a temporary SQL table that pairs source object ids with target object ids, the
 * serialized target object and the linked types pair id, so reference calculators can join against
 * it. The constructor creates the table at once and Dispose drops it, so the table exists in the
 * database for as long as this object and should be disposed when no longer needed. In between,
 * the AddDataFrom overloads fill rows either by a direct insert-select over a workflow step's
 * mapping table or by handing the table to the mapping sub-storage. Every database step opens and
 * disposes its own connection from the shared provider, so no connection is held between calls.
 */
using System;
using System.Linq;
using JalneBex.QcProjects.Tables;
using JalneBex.QcProjects.TableManagers;
using System.Data.SqlClient;
using JalneBex.QcDbConnection;
using NLog;
using JalneBex.MappingStorage;
using JalneBex.ConnectorSpace;
using JalneBex.Common.Operations;

namespace JalneBex.ExecutionStorage
{
    /// <summary>
    /// Reference dictionary.
    /// Object Ids Mapping.
    /// </summary>
    public class ReferencesDictionary : IDisposable
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        private readonly IQcDbConnectionProvider connectionProvider;
        private readonly ReferencesDictionaryTable referencesDictionaryTable;

        /// <summary>
        /// Constructing the dictionary has a database side effect: the table is created before the
        /// constructor returns, so a failure there throws from construction and leaves no instance
        /// to dispose.
        /// </summary>
        internal ReferencesDictionary(ReferencesDictionaryTable referencesDictionaryTable, IQcDbConnectionProvider connectionProvider)
        {
            this.connectionProvider = connectionProvider;
            this.referencesDictionaryTable = referencesDictionaryTable;
            using (IQcDbConnection dbConnection = this.connectionProvider.CreateDbConnection())
            {
                dbConnection.CreateTable(this.referencesDictionaryTable);
            }
        }

        /// <summary>
        /// Adds the data from.
        /// </summary>
        /// <param name="storage">The storage.</param>
        /// <param name="inverseSourceAndTargetSide">if set to <c>true</c> [inverse source and target side].</param>
        public void AddDataFrom(IWorkflowStepExecutionStorage storage, bool inverseSourceAndTargetSide)
        {
            // Only the concrete storage exposes the mapping table, import storages and run
            // configuration the query needs; any other implementation, or null, throws
            // InvalidOperationException.
            WorkflowStepExecutionStorage workflowStepExecutionStorage = storage as WorkflowStepExecutionStorage;
            if (workflowStepExecutionStorage == null)
            {
                throw new InvalidOperationException();
            }
            // Copies each mapped pair into the dictionary: a mapping row's two ids are joined to
            // their import tables to get each side's objectId, and the target side's systemEntry
            // becomes targetObject. The insert has no duplicate check, so calling this twice for
            // the same step adds the rows again.
            QueryBuilder insertDictionaryQueryBuilder = new QueryBuilder(
            @"insert into [$referencesDictionaryTable](sourceObjectId, targetObjectId, targetObject, linkedObjectTypesPairId)
                  select sourceTable.objectId, targetTable.objectId, targetTable.systemEntry, @linkedObjectTypesPairId from
                    [$mappingTable] mt
                    inner join [$sourceImportStorageTable] sourceTable on mt.$sourceIdColumn = sourceTable.id
                    inner join [$targetImportStorageTable] targetTable on mt.$targetIdColumn = targetTable.id
                ");
            insertDictionaryQueryBuilder.AddParameter("$referencesDictionaryTable", referencesDictionaryTable.TableName);
            insertDictionaryQueryBuilder.AddParameter("$mappingTable", workflowStepExecutionStorage.MappedTable.TableName);
            // The inverse flag swaps both import tables here and the two id columns below
            // together, so each join stays consistent. Example: with inverseSourceAndTargetSide
            // true, mt's TargetIdColumn joins the target import table, and that table's objectId
            // lands in sourceObjectId.
            insertDictionaryQueryBuilder.AddParameter("$sourceImportStorageTable", inverseSourceAndTargetSide ? (workflowStepExecutionStorage.TargetImportStorage as ImportExecutionStorage).ImportTable.TableName : (workflowStepExecutionStorage.SourceImportStorage as ImportExecutionStorage).ImportTable.TableName);
            insertDictionaryQueryBuilder.AddParameter("$targetImportStorageTable", inverseSourceAndTargetSide ? (workflowStepExecutionStorage.SourceImportStorage as ImportExecutionStorage).ImportTable.TableName : (workflowStepExecutionStorage.TargetImportStorage as ImportExecutionStorage).ImportTable.TableName);
            insertDictionaryQueryBuilder.AddParameter("$sourceIdColumn", inverseSourceAndTargetSide ? MappedTable.TargetIdColumn.Name : MappedTable.SourceIdColumn.Name);
            insertDictionaryQueryBuilder.AddParameter("$targetIdColumn", inverseSourceAndTargetSide ? MappedTable.SourceIdColumn.Name : MappedTable.TargetIdColumn.Name);
            string insertDictionaryQuery = insertDictionaryQueryBuilder.GetParametrizedQuery();
            // Tags every inserted row with the step's linked types pair id, which the calculators'
            // ignored-types filters later compare against the linkedObjectTypesPairId column.
            SqlParameter[] sqlParameters =
            {
                new SqlParameter("@linkedObjectTypesPairId", workflowStepExecutionStorage.RunConfiguration.LinkedTypesPairConfiguration.Id)
            };
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                dbConnection.ExecuteNonQuery(insertDictionaryQuery, sqlParameters);
            }
        }

        /// <summary>
        /// Adds the data from.
        /// </summary>
        /// <param name="mappingSubStorage">The mapping sub storage.</param>
        /// <param name="sourceStorage">The source storage.</param>
        /// <param name="targetStorage">The target storage.</param>
        public void AddDataFrom(IMappingSubStorage mappingSubStorage, IImportExecutionStorage sourceStorage, IImportExecutionStorage targetStorage)
        {
            // Each of the four remaining overloads downcasts its arguments to the concrete types
            // and throws InvalidOperationException for the first one that is null or another
            // implementation, before any connection is opened.
            MappingSubStorageImpl mappingSubStorageImpl = mappingSubStorage as MappingSubStorageImpl;
            if (mappingSubStorageImpl == null)
            {
                throw new InvalidOperationException();
            }
            ImportExecutionStorage sourceStorageImpl = sourceStorage as ImportExecutionStorage;
            if (sourceStorageImpl == null)
            {
                throw new InvalidOperationException();
            }
            ImportExecutionStorage targetStorageImpl = targetStorage as ImportExecutionStorage;
            if (targetStorageImpl == null)
            {
                throw new InvalidOperationException();
            }
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                // Row production is left entirely to the mapping sub-storage, which receives this
                // dictionary's table and a connection that is disposed when the call returns.
                mappingSubStorageImpl.InsertAlreadyMappedObjects(referencesDictionaryTable, sourceStorageImpl, targetStorageImpl, dbConnection);
            }
        }

        /// <summary>
        /// Adds the data from.
        /// </summary>
        /// <param name="mappingSubStorage">The mapping sub storage.</param>
        /// <param name="sourceSubSpace">The source sub space.</param>
        /// <param name="targetStorage">The target storage.</param>
        public void AddDataFrom(IMappingSubStorage mappingSubStorage, IConnectorSubSpace sourceSubSpace, IImportExecutionStorage targetStorage)
        {
            // Same checks as the overload above, for a source given as a connector sub-space
            // instead of an import storage.
            MappingSubStorageImpl mappingSubStorageImpl = mappingSubStorage as MappingSubStorageImpl;
            if (mappingSubStorageImpl == null)
            {
                throw new InvalidOperationException();
            }
            ConnectorSubSpace sourceSubSpaceImpl = sourceSubSpace as ConnectorSubSpace;
            if (sourceSubSpaceImpl == null)
            {
                throw new InvalidOperationException();
            }
            ImportExecutionStorage targetStorageImpl = targetStorage as ImportExecutionStorage;
            if (targetStorageImpl == null)
            {
                throw new InvalidOperationException();
            }
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                mappingSubStorageImpl.InsertAlreadyMappedObjects(referencesDictionaryTable, sourceSubSpaceImpl, targetStorageImpl, dbConnection);
            }
        }

        /// <summary>
        /// Adds the data from.
        /// </summary>
        /// <param name="mappingSubStorage">The mapping sub storage.</param>
        /// <param name="sourceStorage">The source storage.</param>
        /// <param name="targetSubSpace">The target sub space.</param>
        public void AddDataFrom(IMappingSubStorage mappingSubStorage, IImportExecutionStorage sourceStorage, IConnectorSubSpace targetSubSpace)
        {
            // Mirror of the previous overload: here the target side is the connector sub-space.
            MappingSubStorageImpl mappingSubStorageImpl = mappingSubStorage as MappingSubStorageImpl;
            if (mappingSubStorageImpl == null)
            {
                throw new InvalidOperationException();
            }
            ImportExecutionStorage sourceStorageImpl = sourceStorage as ImportExecutionStorage;
            if (sourceStorageImpl == null)
            {
                throw new InvalidOperationException();
            }
            ConnectorSubSpace targetSubSpaceImpl = targetSubSpace as ConnectorSubSpace;
            if (targetSubSpaceImpl == null)
            {
                throw new InvalidOperationException();
            }
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                mappingSubStorageImpl.InsertAlreadyMappedObjects(referencesDictionaryTable, sourceStorageImpl, targetSubSpaceImpl, dbConnection);
            }
        }

        /// <summary>
        /// Adds the data from.
        /// </summary>
        /// <param name="mappingSubStorage">The mapping sub storage.</param>
        /// <param name="sourceSubSpace">The source sub space.</param>
        /// <param name="targetSubSpace">The target sub space.</param>
        public void AddDataFrom(IMappingSubStorage mappingSubStorage, IConnectorSubSpace sourceSubSpace, IConnectorSubSpace targetSubSpace)
        {
            // Both sides are connector sub-spaces; the concrete types chosen by the casts decide
            // at compile time which InsertAlreadyMappedObjects overload is called.
            MappingSubStorageImpl mappingSubStorageImpl = mappingSubStorage as MappingSubStorageImpl;
            if (mappingSubStorageImpl == null)
            {
                throw new InvalidOperationException();
            }
            ConnectorSubSpace sourceSubSpaceImpl = sourceSubSpace as ConnectorSubSpace;
            if (sourceSubSpaceImpl == null)
            {
                throw new InvalidOperationException();
            }
            ConnectorSubSpace targetSubSpaceImpl = targetSubSpace as ConnectorSubSpace;
            if (targetSubSpaceImpl == null)
            {
                throw new InvalidOperationException();
            }
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                mappingSubStorageImpl.InsertAlreadyMappedObjects(referencesDictionaryTable, sourceSubSpaceImpl, targetSubSpaceImpl, dbConnection);
            }
        }

        /// <summary>
        /// Gets the dictionary table.  Only use it to create import query, using inner join for example.
        /// </summary>
        /// <value>The dictionary table.</value>
        internal ReferencesDictionaryTable DictionaryTable
        {
            // The calculators read this table's TableName to splice it into their queries. The
            // table exists in the database only until Dispose drops it.
            get
            {
                return referencesDictionaryTable;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        public void Dispose()
        {
            // Dropping is best-effort: any exception from opening the connection or dropping the
            // table is logged as a warning and not rethrown, so a failed drop leaves the table in
            // the database.
            try
            {
                using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
                {
                    dbConnection.DropTable(referencesDictionaryTable);
                }
            }
            catch (Exception ex)
            {
                log.WarnException(string.Format("Failed to drop {0} table!", referencesDictionaryTable.TableName), ex);
            }
        }

        #endregion
    }
}
