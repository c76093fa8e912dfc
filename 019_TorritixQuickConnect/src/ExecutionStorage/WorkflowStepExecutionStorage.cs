/*
 * Holds the per-run SQL tables for one workflow step and serves the step's operations from them.
 * The constructor builds source and target import, duplicate and reference tables, mapping tables
 * and operation tables from the workflow run and step run ids, then wires two
 * ImportExecutionStorage instances and a mapping-operations object over them. CreateTables must
 * run against a connection before the read and save methods use those tables, and DropTables
 * removes them. Operation blanks are built from imported and mapped rows according to the step's
 * sync type, saved back through bulk inserts, and read again as TestModeOperation objects joined
 * with the imported source and target entries. Reference values and nested operations live in
 * their own tables, filtered by a parent operation's id, and each read, count and save method
 * opens its own connection from the shared provider.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.QcDbConnection;
using Torritix.QuickConnect.QcProjects.BulkInsert;
using Torritix.QuickConnect.QcProjects.ExecutionStorage.Tables;
using Torritix.QuickConnect.QcProjects.Tables;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.SyncHistory;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using NLog;
using QcAttributeOperation = Torritix.QuickConnect.UnifiedConnectorModel.QcAttributeOperation;

namespace Torritix.QuickConnect.ExecutionStorage
{
    /// <summary>
    /// Implements both the storage interface and the operations interface on one object, so
    /// WorkflowStepOperations can return this instance and both views share the same tables and
    /// connection provider.
    /// </summary>
    internal class WorkflowStepExecutionStorage : IWorkflowStepExecutionStorage, IWorkflowStepOperations
    {
        /// <summary>
        /// Shared by both import storages: each is constructed with this same instance, while every
        /// other import table below exists once per side.
        /// </summary>
        private readonly ImportCookiesTable importCookiesTable;

        /// <summary>
        /// Source-side tables; the true flag passed to each constructor is what separates them from
        /// the target set below, which is built with false over the same run and step ids.
        /// </summary>
        private readonly ImportDataTable sourceImportDataTable;
        private readonly QcProjects.ExecutionStorage.Tables.ImportedDuplicatesTable sourceImportedDuplicatesTable;
        private readonly ImportedReferencesTable sourceReferencesTable;
        private readonly LoadedReferencesTable sourceLoadedReferencesTable;

        private readonly ImportDataTable targetImportDataTable;
        private readonly QcProjects.ExecutionStorage.Tables.ImportedDuplicatesTable targetImportedDuplicatesTable;
        private readonly ImportedReferencesTable targetReferencesTable;
        private readonly LoadedReferencesTable targetLoadedReferencesTable;

        /// <summary>
        /// Pairs of source and target import row ids; GetMappedObjectsQuery joins it to both import
        /// tables to find objects that already have a counterpart.
        /// </summary>
        private readonly MappedTable mappedTable;
        private readonly MappingDataTable mappingDataTable;

        /// <summary>
        /// Hold the saved operations, their reference values and their nested operations; the
        /// latter two are read back by filtering on a parent operation's id.
        /// </summary>
        private readonly OperationsTable operationsTable;
        private readonly OperationReferencesTable operationReferencesTable;
        private readonly NestedOperationsTable nestedOperationsTable;
        /// <summary>
        /// Not in CreateTables' list, though DropTables drops it;
        /// GetSourceReferenceAttributeValuesNotMapped tests whether it exists before querying it.
        /// </summary>
        private readonly MappingDictionaryTable mappingDictionaryTable;

        private readonly long workflowRunId;
        private readonly long stepRunId;
        private readonly IWorkflowStepRunConfiguration runConfig;

        private readonly IQcDbConnectionProvider connectionProvider;

        private readonly ImportExecutionStorage sourceImportStorage;
        private readonly ImportExecutionStorage targetImportStorage;
        private readonly IMappingOperations mappingOperations;

        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Every table object receives the same workflowRunId and stepRunId. The mapping rules come
        /// from the linked object types pair that the step config points to, so the mapping data
        /// table is fixed to that pair for this object's lifetime.
        /// </summary>
        public WorkflowStepExecutionStorage(long workflowRunId, long stepRunId, IWorkflowStepRunConfiguration runConfiguration, IQcDbConnectionProvider connectionProvider)
        {
            this.workflowRunId = workflowRunId;
            this.stepRunId = stepRunId;
            this.runConfig = runConfiguration;
            this.connectionProvider = connectionProvider;

            importCookiesTable = new ImportCookiesTable(workflowRunId, stepRunId);

            sourceImportDataTable = new ImportDataTable(workflowRunId, stepRunId, true);
            sourceImportedDuplicatesTable = new QcProjects.ExecutionStorage.Tables.ImportedDuplicatesTable(workflowRunId, stepRunId, true);
            sourceReferencesTable = new ImportedReferencesTable(workflowRunId, stepRunId, true);
            sourceLoadedReferencesTable = new LoadedReferencesTable(workflowRunId, stepRunId, true);

            targetImportDataTable = new ImportDataTable(workflowRunId, stepRunId, false);
            targetImportedDuplicatesTable = new QcProjects.ExecutionStorage.Tables.ImportedDuplicatesTable(workflowRunId, stepRunId, false);
            targetReferencesTable = new ImportedReferencesTable(workflowRunId, stepRunId, false);
            targetLoadedReferencesTable = new LoadedReferencesTable(workflowRunId, stepRunId, false);

            mappedTable = new MappedTable(workflowRunId, stepRunId);
            
            // The pair supplies only the mapping rules; the source and target object types used
            // for the import storages come from the step config instead.
            var linkedObjectTypesPair = runConfiguration.ConnectionsPairConfiguration.LinkedObjectTypePairs[runConfiguration.StepConfig.LinkedObjectTypesPairId];
            mappingDataTable = new MappingDataTable(workflowRunId, stepRunId, linkedObjectTypesPair.MappingRules);

            operationsTable = new OperationsTable(workflowRunId, stepRunId);
            operationReferencesTable = new OperationReferencesTable(workflowRunId, stepRunId);
            nestedOperationsTable = new NestedOperationsTable(workflowRunId, stepRunId);
            mappingDictionaryTable = new MappingDictionaryTable(workflowRunId, stepRunId);

            // Each side's storage gets its own connection, object type, attribute list and four
            // side-specific tables, plus the shared cookies table and whether that side's
            // connector supports cascade import.
            sourceImportStorage = new ImportExecutionStorage(runConfiguration.SourceConnection, runConfiguration.StepConfig.SourceObjectType, runConfiguration.SourceAttributesForImport[runConfiguration.StepConfig.SourceObjectType],
                                                             sourceImportDataTable, sourceReferencesTable, sourceLoadedReferencesTable, importCookiesTable, sourceImportedDuplicatesTable,
                                                             connectionProvider, runConfiguration.SourceConnectorConfig.SupportsCascadeImport);

            targetImportStorage = new ImportExecutionStorage(runConfiguration.TargetConnection, runConfiguration.StepConfig.TargetObjectType, runConfiguration.TargetAttributesForImport[runConfiguration.StepConfig.TargetObjectType],
                                                             targetImportDataTable, targetReferencesTable, targetLoadedReferencesTable, importCookiesTable, targetImportedDuplicatesTable,
                                                             connectionProvider, runConfiguration.TargetConnectorConfig.SupportsCascadeImport);

            // Mapping operations work over the same two import storages that SourceImportStorage
            // and TargetImportStorage expose, together with the mapped and mapping data tables.
            this.mappingOperations = new MappingOperationsImpl(mappedTable, mappingDataTable, null, sourceImportStorage, targetImportStorage, connectionProvider);
        }

        /// <summary>
        /// Creates the tables on a caller-owned connection, cookies first, then the source side,
        /// target side, mapping and operations tables; mappingDictionaryTable is not created here.
        /// </summary>
        internal void CreateTables(IQcDbConnection dbConnection)
        {
            dbConnection.CreateTable(importCookiesTable);

            dbConnection.CreateTable(sourceImportDataTable);
            dbConnection.CreateTable(sourceImportedDuplicatesTable);
            dbConnection.CreateTable(sourceReferencesTable);
            dbConnection.CreateTable(sourceLoadedReferencesTable);

            dbConnection.CreateTable(targetImportDataTable);
            dbConnection.CreateTable(targetImportedDuplicatesTable);
            dbConnection.CreateTable(targetReferencesTable);
            dbConnection.CreateTable(targetLoadedReferencesTable);

            dbConnection.CreateTable(mappedTable);
            dbConnection.CreateTable(mappingDataTable);

            dbConnection.CreateTable(operationsTable);
            dbConnection.CreateTable(operationReferencesTable);
            dbConnection.CreateTable(nestedOperationsTable);
        }

        /// <summary>
        /// Drops the same tables as CreateTables plus mappingDictionaryTable, on a connection the
        /// caller owns and disposes; after this, the read and save methods need CreateTables again
        /// before they can query.
        /// </summary>
        internal void DropTables(IQcDbConnection dbConnection)
        {
            dbConnection.DropTable(importCookiesTable);

            dbConnection.DropTable(sourceImportDataTable);
            dbConnection.DropTable(sourceImportedDuplicatesTable);
            dbConnection.DropTable(sourceReferencesTable);
            dbConnection.DropTable(sourceLoadedReferencesTable);

            dbConnection.DropTable(targetImportDataTable);
            dbConnection.DropTable(targetImportedDuplicatesTable);
            dbConnection.DropTable(targetReferencesTable);
            dbConnection.DropTable(targetLoadedReferencesTable);

            dbConnection.DropTable(mappedTable);
            dbConnection.DropTable(mappingDataTable);

            dbConnection.DropTable(operationsTable);
            dbConnection.DropTable(operationReferencesTable);
            dbConnection.DropTable(nestedOperationsTable);

            dbConnection.DropTable(mappingDictionaryTable);
        }

        /// <summary>
        /// Gives code in this assembly direct access to the mapped table, which the interface
        /// members reach only through MappingOperations.
        /// </summary>
        internal MappedTable MappedTable
        {
            get { return mappedTable; }
        }

        #region IWorkflowStepExecutionStorage implementation

        public long WorkflowRunId
        {
            get { return workflowRunId; }
        }

        public long StepRunId
        {
            get { return stepRunId; }
        }

        public IWorkflowStepRunConfiguration RunConfiguration
        {
            get { return runConfig; }
        }

        public IImportExecutionStorage SourceImportStorage
        {
            get { return sourceImportStorage; }
        }

        public IImportExecutionStorage TargetImportStorage
        {
            get { return targetImportStorage; }
        }

        /// <summary>
        /// Returns this object, because the class implements IWorkflowStepOperations itself.
        /// </summary>
        public IWorkflowStepOperations WorkflowStepOperations
        {
            get { return this; }
        }

        public IMappingOperations MappingOperations
        {
            get { return mappingOperations; }
        }

        /// <summary>
        /// Each call builds a new MappingDictionary; separate instances are all built on the same
        /// mappingDictionaryTable and provider.
        /// </summary>
        public MappingDictionary CreateMappingDictionary()
        {
            return new MappingDictionary(mappingDictionaryTable, connectionProvider);
        }

        /// <summary>
        /// A new calculator per call, built from the connections pair configuration and the same
        /// two import storages this step exposes.
        /// </summary>
        public IReferenceOperationValuesCalculator CreateReferencesCalculator()
        {
            return new ReferencesCalculator(runConfig.ConnectionsPairConfiguration, sourceImportStorage, targetImportStorage, connectionProvider);
        }

        /// <summary>
        /// Picks the blank builder from the sync settings type; each builder is a lazy iterator, so
        /// no query runs until the result is enumerated. An unknown sync type throws
        /// InvalidOperationException at once, because this switch is not itself inside an iterator.
        /// </summary>
        public IEnumerable<TestModeOperation> GetOperationBlanks()
        {
            switch (runConfig.StepConfig.StepSyncSettings.Type)
            {
                case SyncSettingsType.Provision:
                    return GetProvisionOperationBlanks();
                case SyncSettingsType.Update:
                    return GetUpdateOperationBlanks();
                case SyncSettingsType.Deprovision:
                    return GetDeprovisionOperationBlanks();
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Streams the operations into operationsTable through a bulk inserter in batches of 1000
        /// rows, converting each with the converter OperationsConverter builds for that table. The
        /// using blocks unwind in reverse order, so the inserter is disposed before its connection.
        /// </summary>
        public void SaveOperations(IEnumerable<IOperation> operations)
        {
            using (var dbConnection = connectionProvider.CreateDbConnection())
            using (var bulkInserter = dbConnection.CreateBulkInserter(operationsTable, OperationsConverter.GetConverter(operationsTable)))
            {
                bulkInserter.BatchSize = 1000;
                bulkInserter.BulkInsertTimeout = 0; //no limit
                bulkInserter.WriteToServer(new InternalAsyncIterator<IOperation>(operations));
            }
        }

        /// <summary>
        /// Forward-sync save: the shared private overload gets isBackSync false, and the getters
        /// with false read rows whose IsBackSync column is null.
        /// </summary>
        public void SaveReferenceOperationValues(
            IOperation rootOperation,
            string refAttrName,
            IEnumerable<IRefAttributeOperationValue> values)
        {
            SaveReferenceOperationValues(rootOperation, refAttrName, values, false);
        }

        /// <summary>
        /// Same as the forward save but with isBackSync true; back-sync rows are later read with an
        /// IsNotNull filter on IsBackSync.
        /// </summary>
        public void SaveBackSyncReferenceOperationValues(
            IOperation rootOperation,
            string refAttrName,
            IEnumerable<IRefAttributeOperationValue> values)
        {
            SaveReferenceOperationValues(rootOperation, refAttrName, values, true);
        }


        /// <summary>
        /// The converter is bound to the parent operation and cookie, the same two values
        /// GetNestedOperations later uses as its equality filters to find these rows again.
        /// </summary>
        public void SaveNestedOperations(IOperation parentOperation, string cookie, IEnumerable<IOperation> nestedOperations)
        {
            Converter<IOperation, TableRecord> converter = OperationsConverter.GetNestedObjectsConverter(nestedOperationsTable, parentOperation, cookie);

            using (var dbConnection = connectionProvider.CreateDbConnection())
            using (var bulkInserter = dbConnection.CreateBulkInserter(nestedOperationsTable, converter))
            {
                bulkInserter.BatchSize = 1000;
                bulkInserter.BulkInsertTimeout = 3600 * 3; //3 hours
                bulkInserter.WriteToServer(new InternalAsyncIterator<IOperation>(nestedOperations));
            }
        }

        /// <summary>
        /// Counts every row in operationsTable; no filter is applied.
        /// </summary>
        public int GetOperationsCount()
        {
            using (var dbConnection = connectionProvider.CreateDbConnection())
            {
                return dbConnection.SelectCount(operationsTable.TableName);
            }
        }
        

        /// <summary>
        /// The count overloads in pairs differ only in the isBackSync flag given to the private
        /// count methods: false counts rows whose IsBackSync column is null, true counts rows where
        /// it is not null.
        /// </summary>
        public int GetReferenceOperationValuesCount(
            IOperation rootOperation,
            string refAttrName)
        {
            return GetReferenceOperationValuesCount(rootOperation, refAttrName, false);
        }

        public int GetBackSyncReferenceOperationValuesCount(
            IOperation rootOperation,
            string refAttrName)
        {
            return GetReferenceOperationValuesCount(rootOperation, refAttrName, true);
        }

        /// <summary>
        /// Narrows the count to one attribute operation as well; the enum is compared as a byte,
        /// the same form the read methods cast it back from.
        /// </summary>
        public int GetReferenceOperationValuesCount(
            IOperation rootOperation,
            string refAttrName,
            QcAttributeOperation attributeOperation)
        {
            return GetReferenceOperationValuesCount(rootOperation, refAttrName, attributeOperation, false);
        }

        public int GetBackSyncReferenceOperationValuesCount(
            IOperation rootOperation,
            string refAttrName,
            QcAttributeOperation attributeOperation)
        {
            return GetReferenceOperationValuesCount(rootOperation, refAttrName, attributeOperation, true);
        }

        /// <summary>
        /// Reads every saved operation with no property filter and topNumber -1. When the settings
        /// call for it, the rows are ordered by the length of a path held in XML; otherwise
        /// orderByColumn stays null and no order column is given.
        /// </summary>
        public IEnumerable<IOperation> GetOperations()
        {
            TableColumn orderByColumn = null;
            OrderBy orderByType = OrderBy.Asc;

            var settings = runConfig.StepConfig.StepSyncSettings;

            switch (settings.Type)
            {
                case SyncSettingsType.Provision:
                    if (settings.AsProvisionSyncSettings.TargetContainer != null)
                    {
                        // Provision: ascending length of the request's ParentPath attribute, so an
                        // entry whose parent path is "/a" (length 2) comes before one under "/a/b"
                        // (length 4). The expression reads the Request column of the query built
                        // by the private GetOperations.
                        orderByColumn = new TableColumn("len(Request.value('(/request/@ParentPath)[1]', 'nvarchar(256)'))", "int", SqlDbType.Int, false, false);
                        orderByType = OrderBy.Asc;
                    }
                    break;
                case SyncSettingsType.Update:
                    if (settings.AsUpdateSyncSettings.TargetContainer != null || settings.AsUpdateSyncSettings.NameGenerationRules.Count > 0)
                    {
                        // Update: descending length of the target entry's Path, read from
                        // systemEntry in t3, which the private GetOperations query binds to the
                        // target import table; a path of length 12 is returned before one of
                        // length 5. Any name generation rule triggers this ordering just as a
                        // target container does.
                        orderByColumn = new TableColumn("len(t3.systemEntry.value('(/systemEntry/@Path)[1]', 'nvarchar(256)'))", "int", SqlDbType.Int, false, false);
                        orderByType = OrderBy.Desc;
                    }
                    break;
                case SyncSettingsType.Deprovision:
                    // The Deprovision action also triggers depth ordering, even when no target container is set.
                    if (settings.AsDeprovisionSyncSettings.TargetContainer != null || settings.AsDeprovisionSyncSettings.Action == DeprovisionAction.Deprovision)
                    {
                        // Same descending target-path expression as Update; it depends on the
                        // alias t3 meaning the target import table in the query it is applied to.
                        orderByColumn = new TableColumn("len(t3.systemEntry.value('(/systemEntry/@Path)[1]', 'nvarchar(256)'))", "int", SqlDbType.Int, false, false);
                        orderByType = OrderBy.Desc;
                    }
                    break;
            }
            // No property filters are passed, and the private overload turns an empty filter array
            // into no column filters.
            return GetOperations(EmptyArray<OperationPropertyFilter>.Instance, -1, orderByColumn, orderByType);
        }

        public IEnumerable<IRefAttributeOperationValue> GetReferenceOperationValues(
            IOperation rootOperation,
            string refAttrName)
        {
            return GetReferenceOperationValues(rootOperation, refAttrName, EmptyArray<PropertyFilter>.Instance, -1, false);
        }

        public IEnumerable<IRefAttributeOperationValue> GetBackSyncReferenceOperationValues(
            IOperation rootOperation,
            string refAttrName)
        {
            return GetReferenceOperationValues(rootOperation, refAttrName, EmptyArray<PropertyFilter>.Instance, -1, true);
        }

        public IEnumerable<SystemEntry> GetReferenceOperationValues(
            IOperation rootOperation,
            string refAttrName,
            QcAttributeOperation attributeOperation)
        {
            return GetReferenceOperationValues(rootOperation, refAttrName, attributeOperation, EmptyArray<PropertyFilter>.Instance, -1, false);
        }

        public IEnumerable<SystemEntry> GetBackSyncReferenceOperationValues(
            IOperation rootOperation,
            string refAttrName,
            QcAttributeOperation attributeOperation)
        {
            return GetReferenceOperationValues(rootOperation, refAttrName, attributeOperation, EmptyArray<PropertyFilter>.Instance, -1, true);
        }

        /// <summary>
        /// Lists the source-side referenced entries of one root entry under one reference attribute
        /// whose objectId has no sourceObjectID row in the mapping dictionary. The root is
        /// identified by an anchor built from the source connection's unique-id attributes and
        /// matched against the RootObjectId column of the source references table.
        /// </summary>
        public IEnumerable<SystemEntry> GetSourceReferenceAttributeValuesNotMapped(
            SystemEntry rootEntry,
            string refAttrName,
            PropertyFilter[] filters)
        {
            var anchor = AnchorBuilder.CreateAnchor(rootEntry, runConfig.SourceConnection.UniqueIdAttributes);

            var query = new StringBuilder();
            // The NOT IN subquery keeps only references with no dictionary entry; the column
            // filters below are passed alongside this query to GetFilteredQueryResult.
            query.AppendFormat("select * from dbo.[{0}] WHERE objectId not in (SELECT sourceObjectID FROM dbo.[{1}])", sourceReferencesTable.TableName, mappingDictionaryTable.TableName);

            // The root anchor and attribute name are always applied; caller property filters are
            // translated onto the SystemEntry column and appended after them.
            var columnFilters = new List<ColumnFilter>(2 + filters.Length)
                                    {
                                        new EqualColumnFilter(ImportedReferencesTable.RootObjectIdColumn, anchor),
                                        new EqualColumnFilter(ImportedReferencesTable.ReferenceAttributeNameColumn,refAttrName)
                                    };
            columnFilters.AddRange(ColumnFilterUtils.CreateSystemEntryColumnFilters(filters, ImportedReferencesTable.SystemEntryColumn));
            
            // Because this is an iterator, the connection is opened and the table checked only
            // when enumeration starts, and the connection is closed when enumeration ends or the
            // enumerator is disposed.
            using (var dbConnection = connectionProvider.CreateDbConnection())
            {
                // The mapping dictionary is built when the step first maps a reference (a reference rule). A step
                // run that only read referenced objects (a value rule's object rule) has none: it left no
                // reference unmapped.
                if (!dbConnection.IsTableExists(mappingDictionaryTable))
                {
                    yield break;
                }

                // Set to -1, the value passed by the overloads that take no topNumber, rather than
                // a caller-chosen cap.
                dbConnection.SelectResultsLimit = -1;
                foreach (var record in dbConnection.GetFilteredQueryResult(query.ToString(), columnFilters.ToArray()))
                {
                    yield return XmlTools.CreateFromXmlString<SystemEntry>((string)record[OperationReferencesTable.SystemEntryColumn.Name]);
                }
            }
        }

        /// <summary>
        /// Caller-filtered and caller-limited read with no ordering: the order column is null.
        /// </summary>
        public IEnumerable<IOperation> GetOperations(OperationPropertyFilter[] filters, int topNumber)
        {
            return GetOperations(filters, topNumber, null, OrderBy.Asc);
        }
        
        public IEnumerable<IRefAttributeOperationValue> GetReferenceOperationValues(IOperation rootOperation, string refAttrName, PropertyFilter[] filters, int topNumber)
        {
            return GetReferenceOperationValues(rootOperation, refAttrName, filters, topNumber, false);
        }

        public IEnumerable<IRefAttributeOperationValue> GetBackSyncReferenceOperationValues(IOperation rootOperation, string refAttrName, PropertyFilter[] filters, int topNumber)
        {
            return GetReferenceOperationValues(rootOperation, refAttrName, filters, topNumber, true);
        }

        public IEnumerable<SystemEntry> GetReferenceOperationValues(IOperation rootOperation, string refAttrName, QcAttributeOperation attributeOperation, PropertyFilter[] filters, int topNumber)
        {
            return GetReferenceOperationValues(rootOperation, refAttrName, attributeOperation, filters, topNumber, false);
        }

        public IEnumerable<SystemEntry> GetBackSyncReferenceOperationValues(IOperation rootOperation, string refAttrName, QcAttributeOperation attributeOperation, PropertyFilter[] filters, int topNumber)
        {
            return GetReferenceOperationValues(rootOperation, refAttrName, attributeOperation, filters, topNumber, true);
        }

        /// <summary>
        /// Reads the nested operations saved for one parent and cookie. The parent must be a
        /// TestModeOperation because its OperationId is the key, and any other IOperation throws
        /// InvalidOperationException, but only on the first MoveNext, since the method is an
        /// iterator.
        /// </summary>
        public IEnumerable<IOperation> GetNestedOperations(IOperation parentOperation, string cookie, OperationPropertyFilter[] filters, int topNumber = -1)
        {
            var parentOp = parentOperation as TestModeOperation;
            if (parentOp == null)
            {
                throw new InvalidOperationException();
            }

            // Only these six columns are read; the parent id and cookie are used for filtering but
            // not returned.
            var selectColumns = new[]
                                    {
                                        NestedOperationsTable.IdColumn,
                                        NestedOperationsTable.SourceObjectColumn,
                                        NestedOperationsTable.TargetObjectColumn,
                                        NestedOperationsTable.RequestColumn,
                                        NestedOperationsTable.BackSyncRequestColumn,
                                        NestedOperationsTable.OperationTypeColumn
                                    };

            var columnFilters = new List<ColumnFilter>(2 + filters.Length)
                                    {
                                        new EqualColumnFilter(NestedOperationsTable.ParentOperationIdColumn, parentOp.OperationId),
                                        new EqualColumnFilter(NestedOperationsTable.CookieColumn, cookie)
                                    };

            // Property filters become filters over the nested table's two entry columns and two
            // request columns; with none, only the parent and cookie filters apply.
            if (filters.Length > 0)
            {
                columnFilters.AddRange(ColumnFilterUtils.CreateOperationColumnFilters(filters,
                                                                                              NestedOperationsTable.SourceObjectColumn,
                                                                                              NestedOperationsTable.TargetObjectColumn,
                                                                                              NestedOperationsTable.RequestColumn,
                                                                                              NestedOperationsTable.BackSyncRequestColumn).ToArray());
            }

            using (var dbConnection = connectionProvider.CreateDbConnection())
            {
                // topNumber defaults to -1 in the signature and is passed straight through as the
                // result limit.
                dbConnection.SelectResultsLimit = topNumber;
                foreach (var record in dbConnection.Select(nestedOperationsTable.TableName, selectColumns, columnFilters.ToArray()))
                {
                    // Run and connection ids come from this storage, not from the row; OperationId
                    // is the nested table's own id column.
                    var operation = new TestModeOperation
                    {
                        WorkflowRunId = workflowRunId,
                        WorkflowStepRunId = stepRunId,
                        SourceConnectionId = runConfig.StepConfig.SourceConnectionId,
                        TargetConnectionId = runConfig.StepConfig.TargetConnectionId,
                        OperationId = (int)record[NestedOperationsTable.IdColumn.Name],
                    };



                    // Each XML column may be NULL, and a NULL leaves the matching property unset
                    // instead of failing the cast to string.
                    if (record[NestedOperationsTable.SourceObjectColumn.Name] != DBNull.Value)
                    {
                        operation.SourceObject = XmlTools.CreateFromXmlString<SystemEntry>((string)record[NestedOperationsTable.SourceObjectColumn.Name]);
                    }

                    if (record[NestedOperationsTable.TargetObjectColumn.Name] != DBNull.Value)
                    {
                        operation.TargetObject = XmlTools.CreateFromXmlString<SystemEntry>((string)record[NestedOperationsTable.TargetObjectColumn.Name]);
                    }

                    if (record[NestedOperationsTable.RequestColumn.Name] != DBNull.Value)
                    {
                        operation.OperationRequest = XmlTools.CreateFromXmlString<Request>((string)record[NestedOperationsTable.RequestColumn.Name]);
                    }

                    if (record[NestedOperationsTable.BackSyncRequestColumn.Name] != DBNull.Value)
                    {
                        operation.BackSyncRequest = XmlTools.CreateFromXmlString<Request>((string)record[NestedOperationsTable.BackSyncRequestColumn.Name]);
                    }

                    // The column holds a byte, so the value is unboxed as byte first and then
                    // converted; unboxing a boxed byte straight to an enum works only if the
                    // enum's underlying type is byte.
                    operation.Type = (OperationType)(byte)record[NestedOperationsTable.OperationTypeColumn.Name];

                    yield return operation;
                }
            }
        }

        /// <summary>
        /// Unfiltered variant: it passes an empty filter array and leaves topNumber at its default.
        /// </summary>
        public IEnumerable<IOperation> GetNestedOperations(IOperation parentOperation, string cookie)
        {
            return GetNestedOperations(parentOperation, cookie, EmptyArray<OperationPropertyFilter>.Instance);
        }

        #endregion

        /// <summary>
        /// Builds one SELECT that joins operationsTable (t1) to the source import table (t2) and
        /// the target import table (t3) by their id columns, then applies filters, limit and order.
        /// Left outer joins keep operations that match only a source row, only a target row or
        /// neither, and CreateOperation copes with the resulting NULLs.
        /// </summary>
        private IEnumerable<IOperation> GetOperations(OperationPropertyFilter[] filters,
                                                                            int topNumber,
                                                                            TableColumn orderByColumn,
                                                                            OrderBy orderByType)
        {
            // The query reads no type column; every operation returned gets the one type implied
            // by the step's sync settings, and an unknown sync type throws when enumeration
            // starts.
            OperationType opType = GetOperationsType();

            var commandBuilder = new StringBuilder();

            // The aliases SourceObject, TargetObject, Request and BackSyncRequest are the names
            // the filters below and CreateOperation read, and t3 is the alias the public
            // GetOperations order expressions assume; renaming any of them breaks those readers.
            commandBuilder.AppendFormat("select t2.{0} as sourceId, t2.{1} as SourceObject, t3.{0} as targetId, t3.{1} as TargetObject, t1.{2} as Request, t1.{3} as BackSyncRequest, t1.{4} as OperationId",
                                            ImportDataTable.IdColumn.Name,
                                            ImportDataTable.SystemEntryColumn.Name,
                                            OperationsTable.RequestColumn.Name,
                                            OperationsTable.BackSyncRequestColumn.Name,
                                            OperationsTable.IdColumn.Name
                                        );

            // with(nolock) lets the read proceed without waiting on locks held by concurrent
            // writers, at the cost of possibly seeing uncommitted rows.
            commandBuilder.AppendFormat(" from [{0}] t1 with(nolock)", operationsTable.TableName);

            commandBuilder.AppendFormat(" left outer join [{0}] t2 with(nolock)", sourceImportStorage.ImportTable.TableName);
            commandBuilder.AppendFormat(" on t1.{0} = t2.{1}", OperationsTable.SourceIdColumn.Name, ImportDataTable.IdColumn.Name);

            commandBuilder.AppendFormat(" left outer join [{0}] t3 with(nolock)", targetImportStorage.ImportTable.TableName);
            commandBuilder.AppendFormat(" on t1.{0} = t3.{1}", OperationsTable.TargetIdColumn.Name, ImportDataTable.IdColumn.Name);

            var query = commandBuilder.ToString();

            ColumnFilter[] columnFilters = EmptyArray<ColumnFilter>.Instance;

            if (filters.Length > 0)
            {
                // Filters target the output aliases rather than table columns, so they apply to
                // the joined result.
                columnFilters = ColumnFilterUtils.CreateOperationColumnFilters(filters, "SourceObject", "TargetObject", "Request", "BackSyncRequest").ToArray();
            }

            using (var dbConnection = connectionProvider.CreateDbConnection())
            {
                // topNumber is passed through unchanged as the result limit.
                dbConnection.SelectResultsLimit = topNumber;
                foreach (var record in dbConnection.GetFilteredQueryResult(query, columnFilters, orderByColumn, orderByType))
                {
                    yield return CreateOperation(record, opType);
                }
            }
        }

        /// <summary>
        /// Shared by GetOperations; an unlisted sync type throws InvalidOperationException, the
        /// same outcome as GetOperationBlanks.
        /// </summary>
        private OperationType GetOperationsType()
        {
            switch (runConfig.StepConfig.StepSyncSettings.Type)
            {
                case SyncSettingsType.Provision:
                    return OperationType.Provisioning;
                case SyncSettingsType.Update:
                    return OperationType.Updating;
                case SyncSettingsType.Deprovision:
                    return OperationType.Deprovisioning;
            }
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Provision candidates are source import rows whose IsNotMapped column is set (not null);
        /// each becomes a blank with only the source side filled in and a fresh provision request.
        /// </summary>
        private IEnumerable<TestModeOperation> GetProvisionOperationBlanks()
        {
            TableColumn[] selectColumns = new[] { ImportDataTable.IdColumn, ImportDataTable.SystemEntryColumn };
            var filter = new IsNotNullColumnFilter(ImportDataTable.IsNotMappedColumn);

            using (var dbConnection = connectionProvider.CreateDbConnection())
            {
                foreach (var record in dbConnection.Select(sourceImportStorage.ImportTable.TableName, selectColumns, filter))
                {
                    var operationBlank = CreateOperationBlank(OperationType.Provisioning);

                    operationBlank.SourceObjectId = (int)record[ImportDataTable.IdColumn.Name];
                    operationBlank.SourceObject = XmlTools.CreateFromXmlString<SystemEntry>((string)record[ImportDataTable.SystemEntryColumn.Name]);
                    operationBlank.OperationRequest = RequestFactory.CreateProvisionRequest();

                    yield return operationBlank;
                }
            }
        }

        /// <summary>
        /// Update candidates are the pairs returned by GetMappedObjectsQuery, whose inner joins
        /// mean both ids are present, so the id casts need no DBNull check.
        /// </summary>
        private IEnumerable<TestModeOperation> GetUpdateOperationBlanks()
        {
            var query = GetMappedObjectsQuery();

            using (var dbConnection = connectionProvider.CreateDbConnection())
            {
                foreach (var record in dbConnection.GetQueryResult(query))
                {
                    var operationBlank = CreateOperationBlank(OperationType.Updating);
                    operationBlank.SourceObjectId = (int)(record["sourceId"]);
                    operationBlank.SourceObject = XmlTools.CreateFromXmlString<SystemEntry>((string)record["SourceObject"]);
                    operationBlank.TargetObjectId = (int)(record["targetId"]);
                    operationBlank.TargetObject = XmlTools.CreateFromXmlString<SystemEntry>((string)record["TargetObject"]);
                    operationBlank.OperationRequest = RequestFactory.CreateUpdateRequest();

                    yield return operationBlank;
                }
            }
        }

        /// <summary>
        /// Builds deprovision candidates from two independent row sets selected by flags in
        /// settings.Criteria, both read on one connection. With Criteria set to IsDeprovisioned |
        /// IsDeleted both loops run and mapped pairs come first, then target rows; with only
        /// MeetsConditions, only the first loop runs.
        /// </summary>
        private IEnumerable<TestModeOperation> GetDeprovisionOperationBlanks()
        {
            var settings = runConfig.StepConfig.StepSyncSettings.AsDeprovisionSyncSettings;
            using (var dbConnection = connectionProvider.CreateDbConnection())
            {
                // > 0 tests whether either of the two flags is set, so IsDeprovisioned or
                // MeetsConditions alone selects all mapped pairs; no conditions are evaluated
                // here.
                if ((settings.Criteria & (DeprovisionCriteria.IsDeprovisioned | DeprovisionCriteria.MeetsConditions)) > 0)
                {
                    var query = GetMappedObjectsQuery();
                    foreach (var record in dbConnection.GetQueryResult(query))
                    {
                        var operationBlank = CreateOperationBlank(OperationType.Deprovisioning);
                        operationBlank.SourceObjectId = (int)(record["sourceId"]);
                        operationBlank.SourceObject = XmlTools.CreateFromXmlString<SystemEntry>((string)record["SourceObject"]);
                        operationBlank.TargetObjectId = (int)record["targetId"];
                        operationBlank.TargetObject = XmlTools.CreateFromXmlString<SystemEntry>((string)record["TargetObject"]);
                        operationBlank.OperationRequest = RequestFactory.CreateDeprovisionRequest();

                        yield return operationBlank;
                    }
                }

                // Target rows with both IsNotMapped and IsPreviouslyMapped set (not null) become
                // blanks with only a target side, so SourceObjectId stays unset.
                if ((settings.Criteria & DeprovisionCriteria.IsDeleted) > 0)
                {
                    TableColumn[] selectColumns = new[] { ImportDataTable.IdColumn, ImportDataTable.SystemEntryColumn };
                    IsNotNullColumnFilter[] filter = new[]
                                                         {
                                                             new IsNotNullColumnFilter(ImportDataTable.IsNotMappedColumn),
                                                             new IsNotNullColumnFilter(ImportDataTable.IsPreviouslyMappedColumn)
                                                         };

                    foreach (var record in dbConnection.Select(targetImportStorage.ImportTable.TableName, selectColumns, filter))
                    {
                        var operationBlank = CreateOperationBlank(OperationType.Deprovisioning);

                        operationBlank.TargetObjectId = (int)record[ImportDataTable.IdColumn.Name];
                        operationBlank.TargetObject = XmlTools.CreateFromXmlString<SystemEntry>((string)record[ImportDataTable.SystemEntryColumn.Name]);
                        operationBlank.OperationRequest = RequestFactory.CreateDeprovisionRequest();

                        yield return operationBlank;
                    }
                }
            }
        }

        /// <summary>
        /// Joins mappedTable (t1) to the target import table as t2 and the source import table as
        /// t3, the reverse of the private GetOperations, where t3 is the target. Inner joins drop
        /// any mapped pair whose source or target row is missing from this run's imports. The
        /// output columns sourceId, SourceObject, targetId and TargetObject are read by name in the
        /// blank builders.
        /// </summary>
        private string GetMappedObjectsQuery()
        {
            StringBuilder commandBuilder = new StringBuilder();

            commandBuilder.AppendFormat("select t3.{0} as sourceId, t3.{1} as SourceObject, t2.{0} as targetId, t2.{1} as TargetObject", ImportDataTable.IdColumn.Name, ImportDataTable.SystemEntryColumn.Name);

            commandBuilder.AppendFormat(" from [{0}] t1 with(nolock)", mappedTable.TableName);

            commandBuilder.AppendFormat(" inner join [{0}] t2 with(nolock)", targetImportStorage.ImportTable.TableName);
            commandBuilder.AppendFormat(" on t1.{0} = t2.{1}", MappedTable.TargetIdColumn.Name, ImportDataTable.IdColumn.Name);

            commandBuilder.AppendFormat(" inner join [{0}] t3 with(nolock)", sourceImportStorage.ImportTable.TableName);
            commandBuilder.AppendFormat(" on t1.{0} = t3.{1}", MappedTable.SourceIdColumn.Name, ImportDataTable.IdColumn.Name);

            return commandBuilder.ToString();
        }

        /// <summary>
        /// Turns one row of the private GetOperations query into a TestModeOperation, taking run
        /// and connection ids from this storage and every other value from the aliased columns.
        /// Left outer joins can leave any of them NULL, so each is checked against DBNull and
        /// skipped when absent; OperationId is read without a check because it comes from
        /// operationsTable itself.
        /// </summary>
        private TestModeOperation CreateOperation(IDataRecord record, OperationType opType)
        {
            var operation = new TestModeOperation
                                {
                                    WorkflowRunId = workflowRunId,
                                    WorkflowStepRunId = stepRunId,
                                    Type = opType,
                                    SourceConnectionId = runConfig.StepConfig.SourceConnectionId,
                                    TargetConnectionId = runConfig.StepConfig.TargetConnectionId,
                                    OperationId = (int)record["OperationId"],
                                    
                                };

            if (record["sourceId"] != DBNull.Value)
            {
                operation.SourceObjectId = (int)record["sourceId"];
            }

            if (record["SourceObject"] != DBNull.Value)
            {
                operation.SourceObject = XmlTools.CreateFromXmlString<SystemEntry>((string)record["SourceObject"]);
            }

            if (record["targetId"] != DBNull.Value)
            {
                operation.TargetObjectId = (int)record["targetId"];
            }

            if (record["TargetObject"] != DBNull.Value)
            {
                operation.TargetObject = XmlTools.CreateFromXmlString<SystemEntry>((string)record["TargetObject"]);
            }

            if (record["Request"] != DBNull.Value)
            {
                operation.OperationRequest = XmlTools.CreateFromXmlString<Request>((string)record["Request"]);
            }

            if (record["BackSyncRequest"] != DBNull.Value)
            {
                operation.BackSyncRequest = XmlTools.CreateFromXmlString<Request>((string)record["BackSyncRequest"]);
            }

            return operation;
        }

        /// <summary>
        /// Every blank carries a new update request as its BackSyncRequest, whatever its type;
        /// callers set the main OperationRequest and the object ids.
        /// </summary>
        private TestModeOperation CreateOperationBlank(OperationType opType)
        {
            var operation = new TestModeOperation
            {
                WorkflowRunId = workflowRunId,
                WorkflowStepRunId = stepRunId,
                Type = opType,
                SourceConnectionId = runConfig.StepConfig.SourceConnectionId,
                TargetConnectionId = runConfig.StepConfig.TargetConnectionId,
                BackSyncRequest = RequestFactory.CreateUpdateRequest()
            };

            return operation;
        }

        /// <summary>
        /// Shared by the forward and back-sync save methods; the converter is bound to the root
        /// operation, attribute name and isBackSync, so each value row is stored against them. It
        /// uses the same long timeout as SaveNestedOperations, while SaveOperations sets none.
        /// </summary>
        private void SaveReferenceOperationValues(IOperation rootOperation, string refAttrName, IEnumerable<IRefAttributeOperationValue> values, bool isBackSync)
        {
            var converter = OperationsConverter.GetReferenceConverter(operationReferencesTable, rootOperation, refAttrName, isBackSync);

            using (var dbConnection = connectionProvider.CreateDbConnection())
            using (var bulkInserter = dbConnection.CreateBulkInserter(operationReferencesTable, converter))
            {
                bulkInserter.BatchSize = 1000;
                bulkInserter.BulkInsertTimeout = 3600 * 3; //3 hours
                bulkInserter.WriteToServer(new InternalAsyncIterator<IRefAttributeOperationValue>(values));
            }
        }


        /// <summary>
        /// Counts one root operation's reference rows for one attribute. The root must be a
        /// TestModeOperation because its OperationId is the key; any other IOperation throws
        /// InvalidOperationException immediately, since this method is not an iterator.
        /// </summary>
        private int GetReferenceOperationValuesCount(
            IOperation rootOperation,
            string refAttrName,
            bool isBackSync)
        {
            var op = rootOperation as TestModeOperation;
            if (op == null)
            {
                throw new InvalidOperationException();
            }

            // Forward-sync rows are those whose IsBackSync column is null and back-sync rows those
            // where it is not null, so the two sets never overlap; the column definition comes
            // from SyncHistory.ReferenceOperationsTable.
            var columnFilters = new[]
                                    {
                                        new EqualColumnFilter(OperationReferencesTable.OperationIdColumn, op.OperationId),
                                        new EqualColumnFilter(OperationReferencesTable.ReferenceAttributeNameColumn, refAttrName),
                                        !isBackSync ?
                                            (ColumnFilter)new IsNullColumnFilter(SyncHistory.ReferenceOperationsTable.IsBackSyncColumn)
                                            : new IsNotNullColumnFilter(SyncHistory.ReferenceOperationsTable.IsBackSyncColumn)
                                    };

            using (var dbConnection = connectionProvider.CreateDbConnection())
            {
                return dbConnection.SelectCount(operationReferencesTable.TableName, columnFilters);
            }
        }

        /// <summary>
        /// Adds an equality filter on the stored attribute operation, compared as a byte; otherwise
        /// the same as the count overload above.
        /// </summary>
        private int GetReferenceOperationValuesCount(
            IOperation rootOperation,
            string refAttrName,
            QcAttributeOperation attributeOperation,
            bool isBackSync)
        {
            var op = rootOperation as TestModeOperation;
            if (op == null)
            {
                throw new InvalidOperationException();
            }

            var columnFilters = new[]
                                    {
                                        new EqualColumnFilter(OperationReferencesTable.OperationIdColumn, op.OperationId),
                                        new EqualColumnFilter(OperationReferencesTable.ReferenceAttributeNameColumn, refAttrName),
                                        new EqualColumnFilter(OperationReferencesTable.OperationColumn, (byte)attributeOperation),
                                        !isBackSync ?
                                            (ColumnFilter)new IsNullColumnFilter(SyncHistory.ReferenceOperationsTable.IsBackSyncColumn)
                                            : new IsNotNullColumnFilter(SyncHistory.ReferenceOperationsTable.IsBackSyncColumn)
                                    };

            using (var dbConnection = connectionProvider.CreateDbConnection())
            {
                return dbConnection.SelectCount(operationReferencesTable.TableName, columnFilters);
            }
        }

        /// <summary>
        /// Iterator over one root operation's reference values for an attribute, in the forward or
        /// back-sync set; the TestModeOperation check throws only when enumeration starts. Caller
        /// property filters are applied to the stored SystemEntry XML.
        /// </summary>
        private IEnumerable<IRefAttributeOperationValue> GetReferenceOperationValues(
            IOperation rootOperation,
            string refAttrName,
            PropertyFilter[] filters,
            int topNumber,
            bool isBackSync)
        {
            var op = rootOperation as TestModeOperation;
            if (op == null)
            {
                throw new InvalidOperationException();
            }
            
            // ReplacedSystemEntry may be NULL and then stays unset; SystemEntry and Operation are
            // cast without a DBNull check.
            var selectColumns = new[]
                                    {
                                        OperationReferencesTable.SystemEntryColumn,
                                        OperationReferencesTable.ReplacedSystemEntryColumn,
                                        OperationReferencesTable.OperationColumn,
                                    };

            var columnFilters = new List<ColumnFilter>(3 + filters.Length)
                                    {
                                        new EqualColumnFilter(OperationReferencesTable.OperationIdColumn, op.OperationId),
                                        new EqualColumnFilter(OperationReferencesTable.ReferenceAttributeNameColumn,refAttrName),
                                        !isBackSync ?
                                            new IsNullColumnFilter(SyncHistory.ReferenceOperationsTable.IsBackSyncColumn)
                                            : new IsNotNullColumnFilter(SyncHistory.ReferenceOperationsTable.IsBackSyncColumn)
                                    };

            columnFilters.AddRange(ColumnFilterUtils.CreateSystemEntryColumnFilters(filters, OperationReferencesTable.SystemEntryColumn));
            
            using (var dbConnection = connectionProvider.CreateDbConnection())
            {
                dbConnection.SelectResultsLimit = topNumber;
                foreach (var record in dbConnection.Select(operationReferencesTable.TableName, selectColumns, columnFilters.ToArray()))
                {
                    var value = new RefAttributeOperationValue
                                    {
                                        ValueSystemEntry = XmlTools.CreateFromXmlString<SystemEntry>((string)record[OperationReferencesTable.SystemEntryColumn.Name]),
                                    };


                    if (record[OperationReferencesTable.ReplacedSystemEntryColumn.Name] != DBNull.Value)
                    {
                        value.ReplacedValueSystemEntry = XmlTools.CreateFromXmlString<SystemEntry>((string)record[OperationReferencesTable.ReplacedSystemEntryColumn.Name]);
                    }

                    // Stored as a byte and converted back through byte, matching the (byte) cast
                    // used when filtering by attribute operation.
                    value.AttributeOperation = (QcAttributeOperation)(byte)record[OperationReferencesTable.OperationColumn.Name];

                    yield return value;
                }
            }
        }

        /// <summary>
        /// Returns only the SystemEntry of each reference value recorded under one attribute
        /// operation for the root. The operation is filtered as a byte, and only the SystemEntry
        /// column is selected.
        /// </summary>
        private IEnumerable<SystemEntry> GetReferenceOperationValues(
            IOperation rootOperation,
            string refAttrName,
            QcAttributeOperation attributeOperation,
            PropertyFilter[] filters,
            int topNumber,
            bool isBackSync)
        {
            var op = rootOperation as TestModeOperation;
            if (op == null)
            {
                throw new InvalidOperationException();
            }

            var columnFilters = new List<ColumnFilter>(3 + filters.Length)
                                    {
                                        new EqualColumnFilter(OperationReferencesTable.OperationIdColumn, op.OperationId),
                                        new EqualColumnFilter(OperationReferencesTable.ReferenceAttributeNameColumn, refAttrName),
                                        new EqualColumnFilter(OperationReferencesTable.OperationColumn, (byte)attributeOperation),
                                        !isBackSync ?
                                            new IsNullColumnFilter(SyncHistory.ReferenceOperationsTable.IsBackSyncColumn)
                                            : new IsNotNullColumnFilter(SyncHistory.ReferenceOperationsTable.IsBackSyncColumn)
                                    };

            columnFilters.AddRange(ColumnFilterUtils.CreateSystemEntryColumnFilters(filters, OperationReferencesTable.SystemEntryColumn));

            using (var dbConnection = connectionProvider.CreateDbConnection())
            {
                dbConnection.SelectResultsLimit = topNumber;
                foreach (var record in dbConnection.Select(operationReferencesTable.TableName, OperationReferencesTable.SystemEntryColumn, columnFilters.ToArray()))
                {
                    yield return XmlTools.CreateFromXmlString<SystemEntry>((string)record[OperationReferencesTable.SystemEntryColumn.Name]);
                }
            }
        }
    }
}
