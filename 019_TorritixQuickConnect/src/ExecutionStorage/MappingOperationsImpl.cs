/*
 * Runs the mapping stage between one source and one target import table in a SQL database. It
 * reads unfiltered import rows as mapping data blanks, bulk-saves the filled blanks into a mapping
 * data table, and pairs source and target rows by rule columns. Rows that are not paired are then
 * flagged as ambiguous or not mapped. The results sit in state that all methods share: the mapped
 * table of (sourceId, targetId) pairs, the clear-mapping table, and flag columns on both import
 * tables. The calculation steps need a set order: first existing pairs, then rule pairs, then
 * ambiguities, then not-mapped rows.
 */
namespace Torritix.QuickConnect.ExecutionStorage
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;
    using Torritix.QuickConnect.Common;
    using Torritix.QuickConnect.MappingStorage;
    using Torritix.QuickConnect.QcDbConnection;
    using Torritix.QuickConnect.QcProjects.BulkInsert;
    using Torritix.QuickConnect.QcProjects.TableManagers;
    using Torritix.QuickConnect.QcProjects.Tables;
    using Torritix.QuickConnect.ServiceModel.Internal;
    using Torritix.QuickConnect.UnifiedConnectorModel;
    using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
    using NLog;

    using IMappingOperation = Torritix.QuickConnect.ServiceModel.Internal.IMappingOperation;

    /// <summary>
    /// Each instance is bound to one source storage and one target storage. Wherever a connection
    /// id chooses a side, only the connection ids of those two storages are accepted.
    /// </summary>
    internal class MappingOperationsImpl : IMappingOperations
    {
        #region Private fields

        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Holds the accepted pairs: source id, target id, mapping type and an already-mapped
        /// marker. A null marker is what the counts and lists below treat as a new pair.
        /// </summary>
        private readonly MappedTable mappedTable;
        /// <summary>
        /// Holds the filled blanks of both sides. A side column separates the rows (0 supplies
        /// source ids, 1 target ids), and there is one group of columns per mapping rule.
        /// </summary>
        private readonly MappingDataTable mappingDataTable;
        /// <summary>
        /// Holds the (sourceId, targetId) pairs queued for clearing. It is fed by
        /// UnmapAlreadyMappedObjects and by undoing an operation marked already mapped.
        /// </summary>
        private readonly ClearMappingTable clearMappingTable;
        /// <summary>
        /// The two storages own the import tables whose Id, SystemEntry and flag columns
        /// (IsFiltered, IsAmbiguity, IsNotMapped) are read and updated here.
        /// </summary>
        private readonly ImportExecutionStorage sourceImportStorage;
        private readonly ImportExecutionStorage targetImportStorage;
        private readonly IQcDbConnectionProvider connectionProvider;
        #endregion

        public MappingOperationsImpl(
            MappedTable mappedTable,
            MappingDataTable mappingDataTable,
            ClearMappingTable clearMappingTable,
            ImportExecutionStorage sourceImportStorage,
            ImportExecutionStorage targetImportStorage,
            IQcDbConnectionProvider connectionProvider)
        {
            this.mappedTable = mappedTable;
            this.mappingDataTable = mappingDataTable;
            this.clearMappingTable = clearMappingTable;
            this.sourceImportStorage = sourceImportStorage;
            this.targetImportStorage = targetImportStorage;
            this.connectionProvider = connectionProvider;
        }

        #region Mapping data blanks

        /// <summary>
        /// An id that belongs to neither side throws ArgumentOutOfRangeException at once. The
        /// import table itself is read only when the returned sequence is enumerated.
        /// </summary>
        public IEnumerable<IMappingDataBlank> GetMappingDataBlanks(Guid connectionId)
        {
            var forSourceSide = this.IsSourceSide(connectionId);
            return this.GetMappingDataBlanks(forSourceSide);
        }

        /// <summary>
        /// Streams the blanks into the mapping data table through a bulk inserter, converting each
        /// one with the converter built for this table.
        /// </summary>
        public void SaveFilledMappingDataBlanks(IEnumerable<IMappingDataBlank> filledMappingDataBlanks)
        {
            using (var connection = this.connectionProvider.CreateDbConnection())
            using (var bulkInsert = connection.CreateBulkInserter<IMappingDataBlank>(this.mappingDataTable, MappingDataBlankConverter.GetConverter(mappingDataTable)))
            {
                // Rows are sent in batches of 1000. The timeout value is handed to the inserter
                // unchanged.
                bulkInsert.BatchSize = 1000;
                bulkInsert.BulkInsertTimeout = 6000;
                bulkInsert.WriteToServer(new InternalAsyncIterator<IMappingDataBlank>(filledMappingDataBlanks));
            }
        }

        #endregion

        #region Mapping operations

        /// <summary>
        /// Only the concrete MappingSubStorageImpl type can write pairs, so any other
        /// implementation, or null, throws InvalidOperationException. The sub-storage inserts its
        /// pairs into the mapped table, which the rule mapping and the flag updates later check
        /// against.
        /// </summary>
        public void CalcAlreadyMappedObjects(IMappingSubStorage mappingSubStorage)
        {
            var mappingSubStorageImpl = mappingSubStorage as MappingSubStorageImpl;
            if (mappingSubStorageImpl == null) throw new InvalidOperationException();

            using (var dbConnection = this.connectionProvider.CreateDbConnection())
            {
                mappingSubStorageImpl.InsertAlreadyMappedObjects(
                    this.mappedTable,
                    this.sourceImportStorage,
                    this.targetImportStorage,
                    dbConnection);
            }
        }

        /// <summary>
        /// Does nothing when no mapping rules are defined, since there would be no rule select to
        /// union. Must run after CalcAlreadyMappedObjects so that rows already paired are skipped
        /// by the not-exists checks.
        /// </summary>
        public void CalcObjectsMappedByRules()
        {
            if (this.mappingDataTable.MappingColumns.Count > 0)
            {
                this.MapObjectsByRules();
            }
        }

        /// <summary>
        /// Also skipped when there are no rules. In that case no row gets the ambiguity flag, and
        /// CalcNotMappedObjects then flags every unfiltered row that has no pair.
        /// </summary>
        public void CalcMappingAmbiguities()
        {
            if (this.mappingDataTable.MappingColumns.Count > 0)
            {
                this.UpdateAmbiguityColumn();
            }
        }

        /// <summary>
        /// Runs with or without rules. It skips rows already flagged ambiguous, so it has to run
        /// after CalcMappingAmbiguities for the two flags to stay apart.
        /// </summary>
        public void CalcNotMappedObjects()
        {
            this.UpdateNotMappedColumn();
        }

        /// <summary>
        /// Same as CalcAlreadyMappedObjects, but it only accepts the SharedMappingSubStorageImpl
        /// type; anything else throws InvalidOperationException.
        /// </summary>
        public void CalcSharedMappedObjects(ISharedMappingSubStorage mappingSubStorage)
        {
            var mappingSubStorageImpl = mappingSubStorage as SharedMappingSubStorageImpl;
            if(mappingSubStorageImpl == null)
                throw new InvalidOperationException();

            using (var dbConnection = this.connectionProvider.CreateDbConnection())
            {
                mappingSubStorageImpl.InsertAlreadyMappedObjects(
                    this.mappedTable,
                    this.sourceImportStorage,
                    this.targetImportStorage,
                    dbConnection);
            }
        }

        /// <summary>
        /// Records a user-chosen pair. Both objects are looked up in their import tables by anchor,
        /// and if either one is missing the method returns without writing anything.
        /// </summary>
        public void SaveManualMappingOperation(IMappingOperation operation)
        {
            using (var dbConnection = this.connectionProvider.CreateDbConnection())
            {
                // The operation's Object indexer is read with each storage's connection id to get
                // that side's entry.
                var sourceObjId = this.FindObjectId(true, operation.Object[this.sourceImportStorage.ConnectionId], dbConnection);
                var targetObjId = this.FindObjectId(false, operation.Object[this.targetImportStorage.ConnectionId], dbConnection);

                if (sourceObjId.HasValue && targetObjId.HasValue)
                {
                    // Commit is reached only after the insert and both flag updates have returned;
                    // an exception from any of them skips it.
                    using (var transaction = dbConnection.BeginTransaction())
                    {
                        var record = new TableRecord(this.mappedTable.Columns);
                        record.SetColumnValue(MappedTable.SourceIdColumn, sourceObjId);
                        record.SetColumnValue(MappedTable.TargetIdColumn, targetObjId);
                        // The already-mapped marker is left unset, so this pair is counted and
                        // listed as a new mapping.
                        record.SetColumnValue(MappedTable.MappingTypeColumn, QcMappingType.ManualMapping);

                        dbConnection.InsertTableRecord(this.mappedTable.TableName, record);

                        // Setting both flags to null on both rows removes the objects from the
                        // ambiguity and not-mapped lists and counts, which select rows by non-null
                        // flags.
                        var mappedTableFlagsNull = new[] { new ColumnWithValue(ImportDataTable.IsNotMappedColumn, null), new ColumnWithValue(ImportDataTable.IsAmbiguityColumn, null) };
                        dbConnection.UpdateTable(this.sourceImportStorage.ImportTable.TableName, mappedTableFlagsNull, new EqualColumnFilter(ImportDataTable.IdColumn, sourceObjId));
                        dbConnection.UpdateTable(this.targetImportStorage.ImportTable.TableName, mappedTableFlagsNull, new EqualColumnFilter(ImportDataTable.IdColumn, targetObjId));

                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Only TestModeMappingOperation instances carry the row ids needed to undo; the listing
        /// methods here produce them. Any other operation throws InvalidOperationException.
        /// </summary>
        public void UndoMappingOperation(IMappingOperation operation)
        {
            var casted = operation as TestModeMappingOperation;
            if (casted == null) throw new InvalidOperationException();

            using (var dbConnection = this.connectionProvider.CreateDbConnection())
            {
                var sourceObjectId = casted.SourceObjectId;
                var targetObjectId = casted.TargetObjectId;

                using (var transaction = dbConnection.BeginTransaction())
                {
                    // A pair marked already mapped is also queued in the clear-mapping table. A
                    // pair without the mark is only removed from the mapped table.
                    if (casted.IsAlreadyMapped)
                    {
                        var record = new TableRecord(this.clearMappingTable.Columns);
                        record.SetColumnValue(ClearMappingTable.SourceIdColumn, sourceObjectId);
                        record.SetColumnValue(ClearMappingTable.TargetIdColumn, targetObjectId);

                        dbConnection.InsertTableRecord(this.clearMappingTable.TableName, record);
                    }

                    // Both objects are flagged not mapped again. Their ambiguity flag is left as
                    // it is.
                    var updateFlags = new ColumnWithValue(ImportDataTable.IsNotMappedColumn, true);
                    dbConnection.UpdateTable(this.sourceImportStorage.ImportTable.TableName, updateFlags, new EqualColumnFilter(ImportDataTable.IdColumn, sourceObjectId));
                    dbConnection.UpdateTable(this.targetImportStorage.ImportTable.TableName, updateFlags, new EqualColumnFilter(ImportDataTable.IdColumn, targetObjectId));

                    // Both ids must match, so only this exact pair is deleted, not other pairs
                    // that share one of its objects.
                    var columnFilters = new[] { new EqualColumnFilter(MappedTable.SourceIdColumn, sourceObjectId), new EqualColumnFilter(MappedTable.TargetIdColumn, targetObjectId) };

                    dbConnection.DeleteFrom(this.mappedTable.TableName, columnFilters);

                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Writes the sub-storage's existing pairs into the clear-mapping table instead of the
        /// mapped table, so they are counted and listed as clear-mapping operations.
        /// </summary>
        public void UnmapAlreadyMappedObjects(IMappingSubStorage mappingSubStorage)
        {
            var mappingSubStorageImpl = mappingSubStorage as MappingSubStorageImpl;
            if(mappingSubStorageImpl == null) throw new InvalidOperationException();

            using (var dbConnection = this.connectionProvider.CreateDbConnection())
            {
                mappingSubStorageImpl.InsertAlreadyMappedObjects(
                    this.clearMappingTable,
                    this.sourceImportStorage,
                    this.targetImportStorage,
                    dbConnection);
            }
        }

        #endregion

        #region Mapping operations data

        /// <summary>
        /// Counts every row of the mapped table, whatever its already-mapped marker.
        /// </summary>
        public int GetAllMappingOperationsCount()
        {
            return this.GetMappingOperationsCount();
        }

        /// <summary>
        /// Counts mapped rows whose already-mapped marker is set.
        /// </summary>
        public int GetAlreadyMappedOperationsCount()
        {
            return this.GetMappingOperationsCount(false);
        }

        /// <summary>
        /// Counts mapped rows whose marker is null, which includes the rule and manual pairs
        /// inserted here without a marker.
        /// </summary>
        public int GetNewMappingOperationsCount()
        {
            return this.GetMappingOperationsCount(true);
        }

        /// <summary>
        /// Each row of the clear-mapping table is one clear operation.
        /// </summary>
        public int GetClearMappingOperationsCount()
        {
            using (var dbConnection = this.connectionProvider.CreateDbConnection())
            {
                return dbConnection.SelectCount(this.clearMappingTable.TableName);
            }
        }

        /// <summary>
        /// A row counts as ambiguous whenever its flag is non-null, whatever the value. An unknown
        /// connection id throws before any query runs.
        /// </summary>
        public int GetAmbiguityObjectsCount(Guid connectionId)
        {
            var importStorage = this.IsSourceSide(connectionId) ? this.sourceImportStorage : this.targetImportStorage;
            return importStorage.GetObjectsCount(new IsNotNullColumnFilter(ImportDataTable.IsAmbiguityColumn));
        }

        public int GetNotMappedObjectsCount(Guid connectionId)
        {
            var importStorage = this.IsSourceSide(connectionId) ? this.sourceImportStorage : this.targetImportStorage;
            return importStorage.GetObjectsCount(new IsNotNullColumnFilter(ImportDataTable.IsNotMappedColumn));
        }

        #endregion

        #region Mapping operations infos

        /// <summary>
        /// The parameterless overloads pass no filters and -1 as the limit. With no filters the
        /// connection id is never examined, so Guid.Empty is accepted.
        /// </summary>
        public IEnumerable<IMappingOperation> GetAllMappingOperations()
        {
            return this.GetMappingOperations(null, EmptyArray<PropertyFilter>.Instance, Guid.Empty, -1);
        }

        public IEnumerable<IMappingOperation> GetNewMappingOperations()
        {
            return this.GetMappingOperations(true, EmptyArray<PropertyFilter>.Instance, Guid.Empty, -1);
        }

        public IEnumerable<IMappingOperation> GetAlreadyMappedOperations()
        {
            return this.GetMappingOperations(false, EmptyArray<PropertyFilter>.Instance, Guid.Empty, -1);
        }

        public IEnumerable<IMappingOperation> GetClearMappingOperations()
        {
            return GetClearMappingOperations(EmptyArray<PropertyFilter>.Instance, Guid.Empty, -1);
        }

        public IEnumerable<IMappingOperation> GetAllMappingOperations(PropertyFilter[] filters, Guid filteredConnectionId, int topNumber)
        {
            return this.GetMappingOperations(null, filters, filteredConnectionId, topNumber);
        }

        public IEnumerable<IMappingOperation> GetNewMappingOperations(PropertyFilter[] filters, Guid filteredConnectionId, int topNumber)
        {
            return this.GetMappingOperations(true, filters, filteredConnectionId, topNumber);
        }

        public IEnumerable<IMappingOperation> GetAlreadyMappedOperations(PropertyFilter[] filters, Guid filteredConnectionId, int topNumber)
        {
            return this.GetMappingOperations(false, filters, filteredConnectionId, topNumber);
        }

        /// <summary>
        /// Lists the clear-mapping pairs along with both objects' entries. Because this is an
        /// iterator, argument problems, such as an unknown filteredConnectionId, surface only on
        /// the first MoveNext.
        /// </summary>
        public IEnumerable<IMappingOperation> GetClearMappingOperations(PropertyFilter[] filters,
            Guid filteredConnectionId, int topNumber)
        {
            var commandBuilder = new StringBuilder();

            // t1 is the clear-mapping table, t2 the target import table and t3 the source import
            // table. The aliases sourceId, SourceObject, targetId and TargetObject are the names
            // read back from each record and targeted by the filters.
            commandBuilder.AppendFormat("select t3.{0} as sourceId, t3.{1} as SourceObject, t2.{0} as targetId, t2.{1} as TargetObject",
                ImportDataTable.IdColumn.Name, ImportDataTable.SystemEntryColumn.Name);

            // with(nolock) reads without waiting on locks, so rows still being written by another
            // connection can appear.
            commandBuilder.AppendFormat(" from [{0}] t1 with(nolock)", this.clearMappingTable.TableName);

            // The inner joins drop any clear pair whose source or target row is missing from its
            // import table.
            commandBuilder.AppendFormat(" inner join [{0}] t2 with(nolock) on t1.{1} = t2.{2}",
                this.targetImportStorage.ImportTable.TableName,
                ClearMappingTable.TargetIdColumn.Name,
                ImportDataTable.IdColumn.Name);

            commandBuilder.AppendFormat(" inner join [{0}] t3 with(nolock) on t1.{1} = t3.{2}",
                this.sourceImportStorage.ImportTable.TableName,
                ClearMappingTable.SourceIdColumn.Name,
                ImportDataTable.IdColumn.Name);

            var query = commandBuilder.ToString();
            // Property filters apply to the serialized entry of one side only: SourceObject when
            // filteredConnectionId is the source, TargetObject when it is the target.
            var columnFilters =
                filters.Length > 0 ? ColumnFilterUtils.CreateSystemEntryColumnFilters(filters, this.IsSourceSide(filteredConnectionId) ? "SourceObject" : "TargetObject").ToArray()
                    : EmptyArray<ColumnFilter>.Instance;


            using (var dbConnection = this.connectionProvider.CreateDbConnection())
            {
                // The limit is set on the connection before the query runs; the unfiltered
                // overload passes -1.
                dbConnection.SelectResultsLimit = topNumber;

                foreach (var record in dbConnection.GetFilteredQueryResult(query, columnFilters))
                {
                    // IsAlreadyMapped is not set here. If one of these operations is undone, its
                    // ids are used to delete from the mapped table and to reflag the rows.
                    var operation = new TestModeMappingOperation(this.sourceImportStorage.ConnectionId,
                        this.targetImportStorage.ConnectionId)
                    {
                        MappingType = QcMappingType.ClearMapping,
                        SourceObjectId = (int)record["sourceId"],
                        SourceObject = XmlTools.CreateFromXmlString<SystemEntry>((string)record["SourceObject"]),
                        TargetObjectId = (int)record["targetId"],
                        TargetObject = XmlTools.CreateFromXmlString<SystemEntry>((string)record["TargetObject"])
                    };

                    yield return operation;
                }
            }
        }

        #endregion

        #region Mapped/not mapped/ambiguity objects

        public IEnumerable<SystemEntry> GetAmbiguityObjects(Guid connectionId)
        {
            return this.GetAmbiguityObjects(connectionId, EmptyArray<PropertyFilter>.Instance, -1);
        }

        public IEnumerable<SystemEntry> GetNotMappedObjects(Guid connectionId)
        {
            return this.GetNotMappedObjects(connectionId, EmptyArray<PropertyFilter>.Instance, -1);
        }

        public IEnumerable<SystemEntry> GetNotMappedAndAmbiguityObjects(Guid connectionId)
        {
            return this.GetNotMappedAndAmbiguityObjects(connectionId, EmptyArray<PropertyFilter>.Instance, -1);
        }

        /// <summary>
        /// Selects the rows of the chosen side whose ambiguity flag is non-null. Filters and the
        /// limit are passed through to the import storage.
        /// </summary>
        public IEnumerable<SystemEntry> GetAmbiguityObjects(Guid connectionId, PropertyFilter[] filters, int topNumber)
        {
            var importStorage = this.IsSourceSide(connectionId) ? this.sourceImportStorage : this.targetImportStorage;
            return importStorage.GetObjects(new IsNotNullColumnFilter(ImportDataTable.IsAmbiguityColumn), filters, topNumber);
        }

        public IEnumerable<SystemEntry> GetNotMappedObjects(Guid connectionId, PropertyFilter[] filters, int topNumber)
        {
            var importStorage = this.IsSourceSide(connectionId) ? this.sourceImportStorage : this.targetImportStorage;
            return importStorage.GetObjects(new IsNotNullColumnFilter(ImportDataTable.IsNotMappedColumn), filters, topNumber);
        }

        /// <summary>
        /// A row is returned if either of its two flags is non-null.
        /// </summary>
        public IEnumerable<SystemEntry> GetNotMappedAndAmbiguityObjects(Guid connectionId, PropertyFilter[] filters, int topNumber)
        {
            var importStorage = this.IsSourceSide(connectionId) ? this.sourceImportStorage : this.targetImportStorage;
            var columnFilter = new OrColumnFilter(new IsNotNullColumnFilter(ImportDataTable.IsAmbiguityColumn),
                new IsNotNullColumnFilter(ImportDataTable.IsNotMappedColumn));

            return importStorage.GetObjects(columnFilter, filters, topNumber);
        }

        #endregion

        #region Mapping related objects

        /// <summary>
        /// Returns the other side's entries that match the given entry under any mapping rule,
        /// whether or not they were paired. Because this is an iterator, the side check and the
        /// lookup run on first enumeration. No rules, or an entry with no row, yields an empty
        /// sequence.
        /// </summary>
        public IEnumerable<SystemEntry> GetRelatedObjects(Guid connectionId, SystemEntry entry, int topNumber)
        {
            if (this.mappingDataTable.MappingColumns.Count == 0)
            {
                yield break;
            }

            var forSourceSide = this.IsSourceSide(connectionId);

            using (var dbConnection = this.connectionProvider.CreateDbConnection())
            {
                // Uses the same anchor lookup as manual mapping.
                var objectId = this.FindObjectId(forSourceSide, entry, dbConnection);
                if (objectId == null)
                {
                    yield break;
                }

                // allMapped is the union of all rule matches as (sourceId, targetId). The outer
                // query keeps the matches whose id on the entry's side equals the found id, then
                // joins the other side's import table to fetch its entries.
                var queryBuilder = new QueryBuilder(
                    @"
                      select targetTable.$SystemEntryColumn from
                      ($mappingQuery) as allMapped
                      inner join [$targetTableName] as targetTable on targetTable.id=$targetIdColumn
                      where $sourceIdColumn=$id");

                queryBuilder.AddParameter("$id", objectId.ToString());
                queryBuilder.AddParameter("$SystemEntryColumn", ImportDataTable.SystemEntryColumn.Name);

                // For a source entry, the filter is on the source id and the join goes through the
                // target id into the target import table.
                if (forSourceSide)
                {
                    queryBuilder.AddParameter("$sourceIdColumn", MappedTable.SourceIdColumn.Name);
                    queryBuilder.AddParameter("$targetIdColumn", MappedTable.TargetIdColumn.Name);
                    queryBuilder.AddParameter("$targetTableName", this.targetImportStorage.ImportTable.TableName);
                }
                else
                {
                    // For a target entry the roles swap: the filter is on the target id and the
                    // join goes through the source id into the source import table.
                    queryBuilder.AddParameter("$targetIdColumn", MappedTable.SourceIdColumn.Name);
                    queryBuilder.AddParameter("$sourceIdColumn", MappedTable.TargetIdColumn.Name);
                    queryBuilder.AddParameter("$targetTableName", this.sourceImportStorage.ImportTable.TableName);
                }

                // One select per rule self-joins the mapping data table, side 0 rows against side
                // 1 rows, under that rule's condition. These are the same blocks that
                // MapObjectsByRules builds.
                var selectByRules = new List<string>();
                foreach (MappingRuleColumns mappingColumn in this.mappingDataTable.MappingColumns)
                {
                    var selectBlock = new QueryBuilder(
                      @"select t1.$idColumn as sourceId, t2.$idColumn as targetId from [$mappingDataTable] t1
                  inner join [$mappingDataTable] t2 on t1.$sideColumn=0 and t2.$sideColumn=1 and $subRuleList
                ");

                    selectBlock.AddParameter("$mappingDataTable", this.mappingDataTable.TableName);
                    selectBlock.AddParameter("$idColumn", MappingDataTable.IdColumn.Name);
                    selectBlock.AddParameter("$sideColumn", MappingDataTable.SideColumn.Name);
                    selectBlock.AddParameter("$subRuleList", this.GetMappingCondition(mappingColumn));
                    selectByRules.Add(selectBlock.GetParametrizedQuery());

                }
                // union, unlike union all, drops duplicate pairs, so an object matched by several
                // rules is returned once.
                queryBuilder.AddParameter("$mappingQuery", string.Join(" union ", selectByRules.ToArray()));
                var query = queryBuilder.GetParametrizedQuery();

                dbConnection.SelectResultsLimit = topNumber;
                foreach (var record in dbConnection.GetQueryResult(query))
                {
                    var foundEntry = XmlTools.CreateFromXmlString<SystemEntry>((string)record[ImportDataTable.SystemEntryColumn.Name]);
                    yield return foundEntry;
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Maps a connection id to a side: true for the source storage, false for the target. The
        /// source is checked first, so if both storages share an id it counts as source. Any other
        /// id throws ArgumentOutOfRangeException.
        /// </summary>
        private bool IsSourceSide(Guid connectionId)
        {
            if (Equals(this.sourceImportStorage.ConnectionId, connectionId)) //source side
            {
                return true;
            }
            if (Equals(this.targetImportStorage.ConnectionId, connectionId)) //target side
            {
                return false;
            }
            throw new ArgumentOutOfRangeException("connectionId");
        }

        #region Get mapping data blanks

        /// <summary>
        /// Reads the id and serialized entry of every row on one side whose IsFiltered flag is
        /// null. Filtered rows therefore never reach the mapping data table and can never be
        /// matched by rules.
        /// </summary>
        private IEnumerable<IMappingDataBlank> GetMappingDataBlanks(bool forSourceSide)
        {
            var tableName = forSourceSide ? this.sourceImportStorage.ImportTable.TableName : this.targetImportStorage.ImportTable.TableName;
            var selectColumns = new TableColumn[] { ImportDataTable.IdColumn, ImportDataTable.SystemEntryColumn };
            var filter = new IsNullColumnFilter(ImportDataTable.IsFilteredColumn);

            using (var dbConnection = this.connectionProvider.CreateDbConnection())
            {
                foreach (var record in dbConnection.Select(tableName, selectColumns, filter))
                {
                    var id = (int)record[ImportDataTable.IdColumn.Name];
                    var entry = XmlTools.CreateFromXmlString<SystemEntry>((string)record[ImportDataTable.SystemEntryColumn.Name]);
                    yield return new MappingDataBlank(id, entry, forSourceSide);
                }
            }
        }

        #endregion

        #region Mapping operation data

        /// <summary>
        /// null counts all pairs, true counts pairs with a null already-mapped marker, and false
        /// counts pairs with the marker set.
        /// </summary>
        private int GetMappingOperationsCount(bool? newMapped = null)
        {
            using (var dbConnection = this.connectionProvider.CreateDbConnection())
            {
                if (newMapped == true)
                {
                    return dbConnection.SelectCount(this.mappedTable.TableName, new IsNullColumnFilter(MappedTable.IsAlreadyMappedColumn));
                }
                if (newMapped == false)
                {
                    return dbConnection.SelectCount(this.mappedTable.TableName, new IsNotNullColumnFilter(MappedTable.IsAlreadyMappedColumn));
                }
                return dbConnection.SelectCount(this.mappedTable.TableName);
            }
        }

        #endregion

        #region Mapping operation infos

        /// <summary>
        /// Builds the joined query for the chosen subset, applies property filters to one side's
        /// entry, and turns each row into a TestModeMappingOperation that UndoMappingOperation can
        /// take later.
        /// </summary>
        private IEnumerable<IMappingOperation> GetMappingOperations(bool? newMapped, PropertyFilter[] filters, Guid filteredConnectionId, int topNumber)
        {
            var mappedObjectsQuery = this.GetMappedObjectsQuery(newMapped);
            // When filters are present, filteredConnectionId must name one of the two sides, or
            // the first step of enumeration throws.
            var columnFilters = filters.Length == 0 ? EmptyArray<ColumnFilter>.Instance :
                ColumnFilterUtils.CreateSystemEntryColumnFilters(filters, this.IsSourceSide(filteredConnectionId) ? "SourceObject" : "TargetObject").ToArray();

            using (var dbConnection = this.connectionProvider.CreateDbConnection())
            {
                dbConnection.SelectResultsLimit = topNumber;

                foreach (var record in dbConnection.GetFilteredQueryResult(mappedObjectsQuery, columnFilters))
                {
                    // The mapping type column has to come back boxed as a byte, because it is
                    // unboxed as byte before the enum cast. MapObjectsByRules writes the enum's
                    // byte value into it.
                    var operation = new TestModeMappingOperation(this.sourceImportStorage.ConnectionId, this.targetImportStorage.ConnectionId)
                    {
                        SourceObjectId = (int)record["sourceId"],
                        SourceObject = XmlTools.CreateFromXmlString<SystemEntry>((string)record["SourceObject"]),
                        TargetObjectId = (int)record["targetId"],
                        TargetObject = XmlTools.CreateFromXmlString<SystemEntry>((string)record["TargetObject"]),
                        MappingType = (QcMappingType)(byte)record[MappedTable.MappingTypeColumn.Name]
                    };

                    // Any non-null marker value counts as already mapped. The column is read by
                    // its own name because the query does not alias it.
                    if (record[MappedTable.IsAlreadyMappedColumn.Name] != DBNull.Value)
                    {
                        operation.IsAlreadyMapped = true;
                    }

                    yield return operation;
                }
            }
        }

        /// <summary>
        /// Builds the select over the mapped table t1, joined to the target (t2) and source (t3)
        /// import tables. For newMapped true, " and t1.&lt;marker&gt; is null" is added to each
        /// join's ON clause; for false, "is not null"; for null, nothing. On inner joins an ON
        /// condition filters like a WHERE, so t1 rows outside the subset are dropped.
        /// </summary>
        private string GetMappedObjectsQuery(bool? newMapped)
        {
            var condition = String.Empty;
            if (newMapped != null)
            {
                if (newMapped == true)
                {
                    condition = String.Format(" and t1.{0} is null", MappedTable.IsAlreadyMappedColumn.Name);
                }
                else
                {
                    condition = String.Format(" and t1.{0} is not null", MappedTable.IsAlreadyMappedColumn.Name);
                }
            }

            var commandBuilder = new StringBuilder();

            commandBuilder.AppendFormat("select t3.{0} as sourceId, t3.{1} as SourceObject, t2.{0} as targetId, t2.{1} as TargetObject, t1.{2}, t1.{3}",
                ImportDataTable.IdColumn.Name, ImportDataTable.SystemEntryColumn.Name, MappedTable.MappingTypeColumn.Name, MappedTable.IsAlreadyMappedColumn.Name);

            commandBuilder.AppendFormat(" from [{0}] t1 with(nolock)", this.mappedTable.TableName);

            commandBuilder.AppendFormat(" inner join [{0}] t2 with(nolock) on t1.{1} = t2.{2}",
                this.targetImportStorage.ImportTable.TableName,
                MappedTable.TargetIdColumn.Name,
                ImportDataTable.IdColumn.Name);

            commandBuilder.Append(condition);

            commandBuilder.AppendFormat(" inner join [{0}] t3 with(nolock) on t1.{1} = t3.{2}",
                this.sourceImportStorage.ImportTable.TableName,
                MappedTable.SourceIdColumn.Name,
                ImportDataTable.IdColumn.Name);

            // The condition is repeated on the second join; with inner joins, either copy alone
            // would select the same rows.
            commandBuilder.Append(condition);

            return commandBuilder.ToString();
        }

        #endregion

        #region Mapping calculation

        /// <summary>
        /// Builds the join condition for one rule. For each rule column, both rows must be non-null
        /// and equal, and both rows must have the rule's own filtered column equal to 0. For
        /// columns A and B with filtered column F the result reads "t1.A is not null and t2.A is
        /// not null and t1.A = t2.A and t1.B ... and t1.F = 0 and t2.F = 0".
        /// </summary>
        private string GetMappingCondition(MappingRuleColumns mappingRuleColumns)
        {
            var columnWhereList = new string[mappingRuleColumns.Count];
            var i = 0;
            foreach (var column in mappingRuleColumns)
            {
                // The explicit not-null checks mean that two rows with empty values in a rule
                // column are never paired on that column.
                var columnWhere = String.Format("t1.{0} is not null and t2.{0} is not null and t1.{0} = t2.{0} ", column.Name);
                columnWhereList[i++] = columnWhere;
            }
            var conditions = String.Join(" and ", columnWhereList);
            return string.Format("{0} and t1.{1} = 0 and t2.{1} = 0", conditions, mappingRuleColumns.IsFilteredColumn.Name);
        }

        /// <summary>
        /// Inserts the one-to-one rule pairs into the mapped table with type ByRule, in a single
        /// statement on its own connection.
        /// </summary>
        private void MapObjectsByRules()
        {
            // The inner grouping keeps sources that match exactly one target; the outer grouping
            // then keeps targets matched by exactly one of those sources. Example: A matches X and
            // Y, B matches X, C matches Z. A is dropped first, then B-X and C-Z pass both
            // groupings. Pairs whose source or target is already in the mapped table are skipped,
            // so existing pairs are never duplicated or contradicted.
            var unionRequest = new QueryBuilder(
                @"insert into [$mappedTable] (sourceId, targetId, mappingType)
                  select sourceId, targetId, '$mappingType' from
                  (
                    select min(sourceId) as sourceId, targetId from
                    (
                      select  sourceId, min(targetId) as targetId from
                      ($mappingQuery) as allMapped
                      group by sourceId having count(sourceId) = 1
                    ) as allMappedWithUniqueSourceId
                    group by targetId having count(targetId) = 1
                  ) as allOneToOneMapped
                  where not exists
                  (select 1 from [$mappedTable] mt where mt.$sourceIdColumn = allOneToOneMapped.sourceId)
                  and not exists
                  (select 1 from [$mappedTable] mt where mt.$targetIdColumn = allOneToOneMapped.targetId)
                ");

            unionRequest.AddParameter("$mappedTable", this.mappedTable.TableName);
            // The enum is written as its byte value, matching how GetMappingOperations reads the
            // column back.
            unionRequest.AddParameter("$mappingType", ((byte)QcMappingType.ByRule).ToString());
            unionRequest.AddParameter("$sourceIdColumn", MappedTable.SourceIdColumn.Name);
            unionRequest.AddParameter("$targetIdColumn", MappedTable.TargetIdColumn.Name);

            var selectByRules = new List<string>();
            // Side 0 rows of the mapping data table supply source ids and side 1 rows supply
            // target ids. A pair appears when any rule's condition holds.
            foreach (MappingRuleColumns mappingColumn in this.mappingDataTable.MappingColumns)
            {
                var selectBlock = new QueryBuilder(
                  @"select t1.$idColumn as sourceId, t2.$idColumn as targetId from [$mappingDataTable] t1
                  inner join [$mappingDataTable] t2 on t1.$sideColumn=0 and t2.$sideColumn=1 and $subRuleList
                ");

                selectBlock.AddParameter("$mappingDataTable", this.mappingDataTable.TableName);
                selectBlock.AddParameter("$idColumn", MappingDataTable.IdColumn.Name);
                selectBlock.AddParameter("$sideColumn", MappingDataTable.SideColumn.Name);
                selectBlock.AddParameter("$subRuleList", this.GetMappingCondition(mappingColumn));
                selectByRules.Add(selectBlock.GetParametrizedQuery());

            }
            unionRequest.AddParameter("$mappingQuery", string.Join(" union ", selectByRules.ToArray()));
            var query = unionRequest.GetParametrizedQuery();

            using (var dbConnection = this.connectionProvider.CreateDbConnection())
            {
                dbConnection.ExecuteNonQuery(query);
            }
        }

        /// <summary>
        /// For each rule, flags source rows that match at least one target row but are not a source
        /// in the mapped table, then does the same for target rows. Flags are only ever set to 1
        /// here, so a row flagged by one rule stays flagged. In the MapObjectsByRules example, A
        /// and Y are flagged, while B, C, X and Z are paired and left alone.
        /// </summary>
        private void UpdateAmbiguityColumn()
        {
            using (var dbConnection = this.connectionProvider.CreateDbConnection())
            {
                foreach (MappingRuleColumns mappingColumn in this.mappingDataTable.MappingColumns)
                {
                    var mappingCondition = this.GetMappingCondition(mappingColumn);
                    // Must run after MapObjectsByRules; otherwise the not-exists check would find
                    // none of the rule pairs, and rows later paired by rule would be flagged too.
                    var selectBlock = new QueryBuilder(
                      @"update [$sourceImportTable] set $ambiguityColumn = 1 from
                  (
                    select distinct t1.id from [$mappingDataTable] t1
                    inner join [$mappingDataTable] t2 
                    on t1.side=0 and t2.side=1 
                    and not exists (select 1 from [$mappedTable] mt where mt.sourceId = t1.id)
                    and $subRuleList 
                  ) as ambiguityByOneRule
                  where [$sourceImportTable].id = ambiguityByOneRule.id
                ");

                    selectBlock.AddParameter("$sourceImportTable", this.sourceImportStorage.ImportTable.TableName);
                    selectBlock.AddParameter("$ambiguityColumn", ImportDataTable.IsAmbiguityColumn.Name);
                    selectBlock.AddParameter("$mappingDataTable", this.mappingDataTable.TableName);
                    selectBlock.AddParameter("$mappedTable", this.mappedTable.TableName);
                    selectBlock.AddParameter("$subRuleList", mappingCondition);
                    var query1 = selectBlock.GetParametrizedQuery();

                    dbConnection.ExecuteNonQuery(query1);

                    // The matching query for the target table: here t1 is the side 1 row, and the
                    // mapped-table check uses targetId.
                    selectBlock = new QueryBuilder(
                      @"update [$targetImportTable] set $ambiguityColumn = 1 from
                  (
                    select distinct t1.id from [$mappingDataTable] t1
                    inner join [$mappingDataTable] t2 
                    on t1.side=1 and t2.side=0
                    and not exists (select 1 from [$mappedTable] mt where mt.targetId = t1.id)
                    and $subRuleList
                  ) as ambiguityByOneRule
                  where [$targetImportTable].id = ambiguityByOneRule.id 
                ");

                    selectBlock.AddParameter("$targetImportTable", this.targetImportStorage.ImportTable.TableName);
                    selectBlock.AddParameter("$ambiguityColumn", ImportDataTable.IsAmbiguityColumn.Name);
                    selectBlock.AddParameter("$mappingDataTable", this.mappingDataTable.TableName);
                    selectBlock.AddParameter("$mappedTable", this.mappedTable.TableName);
                    selectBlock.AddParameter("$subRuleList", mappingCondition);
                    var query2 = selectBlock.GetParametrizedQuery();

                    dbConnection.ExecuteNonQuery(query2);
                }
            }
        }

        /// <summary>
        /// Flags as not mapped each row that is unfiltered, not ambiguous and has no pair in the
        /// mapped table. Rows with IsFiltered set get neither flag from this update.
        /// </summary>
        private void UpdateNotMappedColumn()
        {
            using (var dbConnection = this.connectionProvider.CreateDbConnection())
            {
                var selectBlock = new QueryBuilder(
                  @"update [$sourceImportTable] set $notMappedColumn = 1
                  where [$isFilteredColumn] is null and [$ambiguityColumn] is null
                  and not exists
                  (select 1 from [$mappedTable] mt where mt.sourceId = [$sourceImportTable].id)
                ");

                selectBlock.AddParameter("$sourceImportTable", this.sourceImportStorage.ImportTable.TableName);
                selectBlock.AddParameter("$mappedTable", this.mappedTable.TableName);
                selectBlock.AddParameter("$notMappedColumn", ImportDataTable.IsNotMappedColumn.Name);
                selectBlock.AddParameter("$isFilteredColumn", ImportDataTable.IsFilteredColumn.Name);
                selectBlock.AddParameter("$ambiguityColumn", ImportDataTable.IsAmbiguityColumn.Name);
                var query = selectBlock.GetParametrizedQuery();

                dbConnection.ExecuteNonQuery(query);

                // The same update for the target table, checked against the mapped table's
                // targetId.
                selectBlock = new QueryBuilder(
                  @"update [$targetImportTable] set $notMappedColumn = 1
                  where [$isFilteredColumn] is null and [$ambiguityColumn] is null
                  and not exists
                  (select 1 from [$mappedTable] mt where mt.targetId = [$targetImportTable].id)
                ");

                selectBlock.AddParameter("$targetImportTable", this.targetImportStorage.ImportTable.TableName);
                selectBlock.AddParameter("$mappedTable", this.mappedTable.TableName);
                selectBlock.AddParameter("$notMappedColumn", ImportDataTable.IsNotMappedColumn.Name);
                selectBlock.AddParameter("$isFilteredColumn", ImportDataTable.IsFilteredColumn.Name);
                selectBlock.AddParameter("$ambiguityColumn", ImportDataTable.IsAmbiguityColumn.Name);
                query = selectBlock.GetParametrizedQuery();

                dbConnection.ExecuteNonQuery(query);
            }
        }

        #endregion

        /// <summary>
        /// Finds an object's row id by building its anchor from the entry and the side's unique-id
        /// attributes, then matching that anchor against the ObjectId column. Callers treat null as
        /// no matching row.
        /// </summary>
        private int? FindObjectId(bool forSourceSide, SystemEntry entry, IQcDbConnection dbConnection)
        {
            var tableName = forSourceSide
                                ? this.sourceImportStorage.ImportTable.TableName
                                : this.targetImportStorage.ImportTable.TableName;
            var uniqueIdAttributes = forSourceSide
                                         ? this.sourceImportStorage.UniqueIdAttributes
                                         : this.targetImportStorage.UniqueIdAttributes;

            var filter = new EqualColumnFilter(ImportDataTable.ObjectIdColumn, AnchorBuilder.CreateAnchor(entry, uniqueIdAttributes));
            return dbConnection.SelectScalar<int?>(tableName, ImportDataTable.IdColumn, filter);
        }
        #endregion
    }
}
