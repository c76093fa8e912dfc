/*
 * Maintains a database table that records which source object was mapped to which target object,
 * and lets callers look up the targets mapped to a source by its path. The constructor creates the
 * table through a new connection. Every other method also opens its own connection and disposes it
 * when done. The workflow-step overload fills the table with a single insert-select that joins the
 * step's mapped-id table to the source and target import tables. The other overloads check that
 * their arguments are the concrete storage and sub-space types, then pass the insert to the
 * mapping or shared-mapping sub-storage with this table and an open connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Torritix.QuickConnect.ConnectorSpace;
using Torritix.QuickConnect.QcDbConnection;
using Torritix.QuickConnect.QcProjects.Tables;
using Torritix.QuickConnect.QcProjects.TableManagers;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using Torritix.QuickConnect.ServiceModel.Internal;
using NLog;
using Torritix.QuickConnect.MappingStorage;
using System.Data.Common;

namespace Torritix.QuickConnect.ExecutionStorage
{
    public class MappingDictionary
    {
        /// <summary>
        /// Source of short-lived connections; no connection is kept between calls.
        /// </summary>
        private readonly IQcDbConnectionProvider connectionProvider;
        /// <summary>
        /// Names the table and its columns; it is passed to the sub-storages as the insert target
        /// and exposed internally through DictionaryTable.
        /// </summary>
        private readonly MappingDictionaryTable mappingDictionaryTable;

        internal MappingDictionary(MappingDictionaryTable mappingDictionaryTable, IQcDbConnectionProvider connectionProvider)
        {
            this.connectionProvider = connectionProvider;
            this.mappingDictionaryTable = mappingDictionaryTable;
            // The table is created as soon as the object is built, so the later selects and
            // inserts in this class expect it to exist.
            using (IQcDbConnection connection = this.connectionProvider.CreateDbConnection())
                connection.CreateTable(this.mappingDictionaryTable);
        }

        /// <summary>
        /// Returns the targets recorded for a source whose serialized SystemEntry has a Path
        /// property equal to sourceObjectPath. Each matching row's target column holds XML text
        /// that is turned back into a SystemEntry.
        /// </summary>
        public IEnumerable<SystemEntry> GetTargetObjectsMappedOn(string sourceObjectPath)
        {
            using (IQcDbConnection connection =
                connectionProvider.CreateDbConnection())
            {
                // ToArray forces the whole enumeration, including the XML deserialization, to run
                // inside the using block, so the returned array does not depend on the connection
                // after it is disposed.
                return connection.Select(mappingDictionaryTable.TableName,
                    MappingDictionaryTable.TargetObjectColumn,
                    new SystemEntryPropertyColumnFilter(MappingDictionaryTable.SourceObjectColumn, "Path", sourceObjectPath))
                .Select(record =>XmlTools.CreateFromXmlString<SystemEntry>((string)record[MappingDictionaryTable.TargetObjectColumn.Name])).ToArray();
            }
        }

        /// <summary>
        /// Copies the mapped pairs of a workflow step into the table. Only a
        /// WorkflowStepExecutionStorage is accepted; any other implementation gets
        /// InvalidOperationException. Each inserted row carries the object ids and serialized
        /// entries from both import tables, plus the run's linked-types-pair id.
        /// </summary>
        public void AddDataFrom(IWorkflowStepExecutionStorage storage, bool inverseSourceAndTargetSide)
        {
            var stepStorage = storage as WorkflowStepExecutionStorage;
            if (stepStorage == null)
                throw new InvalidOperationException();
            // The $-prefixed names are table and column names that QueryBuilder fills in, while
            // @linkedObjectTypesPairId stays a real SQL parameter. Because of the inner joins, a
            // mapped row is copied only when both of its ids are found in the matching import
            // tables.
            var sqlBuilder = new QueryBuilder(@"insert into [$mappingDictionaryTable](sourceObjectId, sourceObject, targetObjectId, targetObject, linkedObjectTypesPairId)
                  select sourceTable.objectId, sourceTable.systemEntry, targetTable.objectId, targetTable.systemEntry, @linkedObjectTypesPairId from
                    [$mappingTable] mt
                    inner join [$sourceImportStorageTable] sourceTable on mt.$sourceIdColumn = sourceTable.id
                    inner join [$targetImportStorageTable] targetTable on mt.$targetIdColumn = targetTable.id
                ");
            sqlBuilder.AddParameter("$mappingDictionaryTable", this.mappingDictionaryTable.TableName);
            sqlBuilder.AddParameter("$mappingTable", stepStorage.MappedTable.TableName);
            // When inverseSourceAndTargetSide is set, the target import table takes the source
            // role and the source import table takes the target role.
            sqlBuilder.AddParameter("$sourceImportStorageTable", inverseSourceAndTargetSide ? (stepStorage.TargetImportStorage as ImportExecutionStorage).ImportTable.TableName : (stepStorage.SourceImportStorage as ImportExecutionStorage).ImportTable.TableName);      
            sqlBuilder.AddParameter("$targetImportStorageTable", inverseSourceAndTargetSide ? (stepStorage.SourceImportStorage as ImportExecutionStorage).ImportTable.TableName : (stepStorage.TargetImportStorage as ImportExecutionStorage).ImportTable.TableName);
            // The id columns swap together with the tables, so each side's id column always joins
            // the import table of the same side. Example: with inverse true, sourceTable is the
            // target import table joined on mt.TargetIdColumn, and its values land in
            // sourceObjectId and sourceObject.
            sqlBuilder.AddParameter("$sourceIdColumn", inverseSourceAndTargetSide ? MappedTable.TargetIdColumn.Name : MappedTable.SourceIdColumn.Name);
            sqlBuilder.AddParameter("$targetIdColumn", inverseSourceAndTargetSide ? MappedTable.SourceIdColumn.Name : MappedTable.TargetIdColumn.Name);

            string sqlQuery = sqlBuilder.GetParametrizedQuery();
            // This id is the same for every row of the insert and comes from the step's run
            // configuration.
            var parameters = new[] { new SqlParameter("@linkedObjectTypesPairId", stepStorage.RunConfiguration.LinkedTypesPairConfiguration.Id) };
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
                dbConnection.ExecuteNonQuery(sqlQuery, parameters);
        }

        /// <summary>
        /// Adds the pairs a mapping rule already knows, with both sides given as import storages.
        /// The three casts reject anything but the concrete types with InvalidOperationException
        /// before any connection is opened. The sub-storage does the insert inside the using block,
        /// so the connection is disposed as soon as it returns.
        /// </summary>
        public void AddDataFrom(IMappingSubStorage mappingSubStorage, IImportExecutionStorage sourceStorage, IImportExecutionStorage targetStorage)
        {
            var mappingRuleStorage = mappingSubStorage as MappingSubStorageImpl;
            if (mappingRuleStorage == null)
                throw new InvalidOperationException();
            var sourceTableStorage = sourceStorage as ImportExecutionStorage;
            if (sourceTableStorage == null)
                throw new InvalidOperationException();
            var targetTableStorage = targetStorage as ImportExecutionStorage;
            if (targetTableStorage == null)
                throw new InvalidOperationException();
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
                mappingRuleStorage.InsertAlreadyMappedObjects(mappingDictionaryTable, sourceTableStorage, targetTableStorage, dbConnection);
        }

        /// <summary>
        /// Works like the mapping-rule overload with two import storages, but goes through a
        /// shared-mapping sub-storage.
        /// </summary>
        public void AddDataFrom(ISharedMappingSubStorage sharedMappingSubStorage, IImportExecutionStorage sourceStorage, IImportExecutionStorage targetStorage)
        {
            var sharedMappingRuleStorage = sharedMappingSubStorage as SharedMappingSubStorageImpl;
            if (sharedMappingRuleStorage == null)
                throw new InvalidOperationException();
            var sourceTableStorage = sourceStorage as ImportExecutionStorage;
            if (sourceTableStorage == null)
                throw new InvalidOperationException();
            var targetTableStorage = targetStorage as ImportExecutionStorage;
            if (targetTableStorage == null)
                throw new InvalidOperationException();
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
                sharedMappingRuleStorage.InsertAlreadyMappedObjects(mappingDictionaryTable, sourceTableStorage, targetTableStorage, dbConnection);
        }

        /// <summary>
        /// The source side comes from a connector sub-space instead of an import storage; the
        /// target side is still an import storage.
        /// </summary>
        public void AddDataFrom(IMappingSubStorage mappingSubStorage, IConnectorSubSpace sourceSubSpace, IImportExecutionStorage targetStorage)
        {
            var mappingRuleStorage = mappingSubStorage as MappingSubStorageImpl;
            if (mappingRuleStorage == null)
                throw new InvalidOperationException();
            var subSpace = sourceSubSpace as ConnectorSubSpace;
            if (subSpace == null)
                throw new InvalidOperationException();
            var targetTableStorage = targetStorage as ImportExecutionStorage;
            if (targetTableStorage == null)
                throw new InvalidOperationException();
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
                mappingRuleStorage.InsertAlreadyMappedObjects(mappingDictionaryTable, subSpace, targetTableStorage, dbConnection);
        }

        /// <summary>
        /// Shared-mapping counterpart of the overload with a sub-space source and an import-storage
        /// target.
        /// </summary>
        public void AddDataFrom(ISharedMappingSubStorage sharedMappingSubStorage, IConnectorSubSpace sourceSubSpace, IImportExecutionStorage targetStorage)
        {
            var sharedMappingRuleStorage = sharedMappingSubStorage as SharedMappingSubStorageImpl;
            if (sharedMappingRuleStorage == null)
                throw new InvalidOperationException();
            var subSpace = sourceSubSpace as ConnectorSubSpace;
            if (subSpace == null)
                throw new InvalidOperationException();
            var targetTableStorage = targetStorage as ImportExecutionStorage;
            if (targetTableStorage == null)
                throw new InvalidOperationException();
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
                sharedMappingRuleStorage.InsertAlreadyMappedObjects(mappingDictionaryTable, subSpace, targetTableStorage, dbConnection);
        }

        /// <summary>
        /// The source side is an import storage and the target side is a connector sub-space.
        /// </summary>
        public void AddDataFrom(IMappingSubStorage mappingSubStorage, IImportExecutionStorage sourceStorage, IConnectorSubSpace targetSubSpace)
        {
            var mappingRuleStorage = mappingSubStorage as MappingSubStorageImpl;
            if (mappingRuleStorage == null)
                throw new InvalidOperationException();
            var sourceTableStorage = sourceStorage as ImportExecutionStorage;
            if (sourceTableStorage == null)
                throw new InvalidOperationException();
            var subSpace = targetSubSpace as ConnectorSubSpace;
            if (subSpace == null)
                throw new InvalidOperationException();
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
                mappingRuleStorage.InsertAlreadyMappedObjects(mappingDictionaryTable, sourceTableStorage, subSpace, dbConnection);
        }

        /// <summary>
        /// Shared-mapping counterpart of the overload with an import-storage source and a sub-space
        /// target.
        /// </summary>
        public void AddDataFrom(ISharedMappingSubStorage sharedMappingSubStorage, IImportExecutionStorage sourceStorage, IConnectorSubSpace targetSubSpace)
        {
            var sharedMappingRuleStorage = sharedMappingSubStorage as SharedMappingSubStorageImpl;
            if (sharedMappingRuleStorage == null)
                throw new InvalidOperationException();
            var sourceTableStorage = sourceStorage as ImportExecutionStorage;
            if (sourceTableStorage == null)
                throw new InvalidOperationException();
            var subSpace = targetSubSpace as ConnectorSubSpace;
            if (subSpace == null)
                throw new InvalidOperationException();
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
                sharedMappingRuleStorage.InsertAlreadyMappedObjects(mappingDictionaryTable, sourceTableStorage, subSpace, dbConnection);
        }

        /// <summary>
        /// Both sides are connector sub-spaces; each one is cast separately, and a failure on
        /// either throws.
        /// </summary>
        public void AddDataFrom(IMappingSubStorage mappingSubStorage, IConnectorSubSpace sourceSubSpace, IConnectorSubSpace targetSubSpace)
        {
            var mappingRuleStorage = mappingSubStorage as MappingSubStorageImpl;
            if (mappingRuleStorage == null)
                throw new InvalidOperationException();
            var sourceSubSpaceStorage = sourceSubSpace as ConnectorSubSpace;
            if (sourceSubSpaceStorage == null)
                throw new InvalidOperationException();
            var targetSubSpaceStorage = targetSubSpace as ConnectorSubSpace;
            if (targetSubSpaceStorage == null)
                throw new InvalidOperationException();
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
                mappingRuleStorage.InsertAlreadyMappedObjects(mappingDictionaryTable, sourceSubSpaceStorage, targetSubSpaceStorage, dbConnection);
        }

        /// <summary>
        /// Shared-mapping counterpart of the overload with two sub-spaces.
        /// </summary>
        public void AddDataFrom(ISharedMappingSubStorage sharedMappingSubStorage, IConnectorSubSpace sourceSubSpace, IConnectorSubSpace targetSubSpace)
        {
            var sharedMappingRuleStorage = sharedMappingSubStorage as SharedMappingSubStorageImpl;
            if (sharedMappingRuleStorage == null)
                throw new InvalidOperationException();
            var sourceSubSpaceStorage = sourceSubSpace as ConnectorSubSpace;
            if (sourceSubSpaceStorage == null)
                throw new InvalidOperationException();
            var targetSubSpaceStorage = targetSubSpace as ConnectorSubSpace;
            if (targetSubSpaceStorage == null)
                throw new InvalidOperationException();
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
                sharedMappingRuleStorage.InsertAlreadyMappedObjects(mappingDictionaryTable, sourceSubSpaceStorage, targetSubSpaceStorage, dbConnection);
        }

        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Gives internal callers the same table description that the inserts here write to.
        /// </summary>
        internal MappingDictionaryTable DictionaryTable
        {
            get { return mappingDictionaryTable; }
        }
    }
}
