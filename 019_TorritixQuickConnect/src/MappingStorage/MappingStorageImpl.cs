/*
 * Keeps the stored links between objects of two connections in a mapping table, and merged
 * attribute values for those links in a merge table. Each mapping row holds one anchor per
 * connection, a type-pair id and a mapping-type byte, and is found by its long Id. Each merge row
 * points at a mapping row Id and holds the XML of the merged values. Public methods each open
 * their own connection from the provider, taking a shared lock on the mapping table to read and an
 * exclusive one to write. Internal methods use the caller's connection to copy stored links into
 * per-run tables by joining them to import or connector-space tables on object id. Shared-rule
 * variants read the links of another type pair and translate connection ids through
 * GetMatchedConnectionId.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Xml.Serialization;
using Torritix.QuickConnect.ConnectorSpace;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.QcDbConnection;
using Torritix.QuickConnect.QcProjects;
using Torritix.QuickConnect.QcProjects.TableManagers;
using Torritix.QuickConnect.QcProjects.Tables;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using NLog;

namespace Torritix.QuickConnect.MappingStorage
{
  /// <summary>
  /// Serves one linked connection pair. Each anchor column is looked up by connection id through
  /// GetAnchorColumn, and every MappingData read or written here is keyed by connection1Id and
  /// connection2Id.
  /// </summary>
  internal class MappingStorageImpl : IMappingStorage
  {
    /// <summary>
    /// Describes the mapping table: an anchor column per connection, the type-pair id, the mapping
    /// type stored as a byte, and an Id that GetMappingDataId reads as a long.
    /// </summary>
    private readonly MappingStorageTable storageTable;
    /// <summary>
    /// Describes the merge table, which is built over storageTable. Its rows carry a mapping row
    /// Id, one attribute name per connection, and the merged value as XML.
    /// </summary>
    private readonly MergeStorageTable mergeTable;
    /// <summary>
    /// Exposed through LinkedConnectionsPairId and also handed to the mapping table descriptor, so
    /// the table belongs to this pair.
    /// </summary>
    private readonly Guid linkedConnectionsPairId;
    /// <summary>
    /// Together with connection2Id, this fixes which two anchors every row holds. Save, unmap and
    /// merge calls reject data whose anchor for either id is Guid.Empty.
    /// </summary>
    private readonly Guid connection1Id;
    private readonly Guid connection2Id;
    /// <summary>
    /// Supplies a new connection for each public call. The internal bulk methods ignore it and work
    /// on the connection they are given.
    /// </summary>
    private readonly IQcDbConnectionProvider connectionProvider;
    
    public MappingStorageImpl(Guid linkedConnectionsPairId, Guid connection1Id, Guid connection2Id, IQcDbConnectionProvider connectionProvider)
    {
      // storageTable is assigned first because mergeTable is built from it on the next line.
      storageTable = new MappingStorageTable(linkedConnectionsPairId, connection1Id, connection2Id);
      mergeTable = new MergeStorageTable(storageTable, connection1Id, connection2Id);
      this.linkedConnectionsPairId = linkedConnectionsPairId;
      this.connection1Id = connection1Id;
      this.connection2Id = connection2Id;
      this.connectionProvider = connectionProvider;
    }

    public Guid LinkedConnectionsPairId
    {
      get
      {
        return linkedConnectionsPairId;
      }
    }

    /// <summary>
    /// Only wraps the id and this instance; nothing is read. An id with no stored rows still gets a
    /// sub-storage, unlike in GetAllNotEmptySubstorages.
    /// </summary>
    public IMappingSubStorage GetSubStorage(Guid linkedObjectTypesPairId)
    {
      return new MappingSubStorageImpl(linkedObjectTypesPairId, this);
    }

    public ISharedMappingSubStorage GetSharedMappingSubStorage(SharedMappingSettings sharedMappingRule)
    {
      return new SharedMappingSubStorageImpl(sharedMappingRule, this);
    }

    /// <summary>
    /// Yields one sub-storage per distinct type-pair id in the mapping table, so only pairs with at
    /// least one row appear. Because this is an iterator, the connection and shared lock are taken
    /// when enumeration starts and stay held until it ends or the enumerator is disposed.
    /// </summary>
    public IEnumerable<IMappingSubStorage> GetAllNotEmptySubstorages()
    {
      // The table and column names are formatted into brackets, giving select distinct [<column>]
      // from [<table>]. No value parameters are needed because the query compares nothing.
      string query = string.Format("select distinct [{1}] from [{0}]", storageTable.TableName, MappingStorageTable.LinkedObjectTypesPairIdColumn.Name);
      using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
      using (dbConnection.SetLock(storageTable.TableName, DbLockMode.Shared))
        foreach (IDataRecord record in dbConnection.GetQueryResult(query))
          yield return new MappingSubStorageImpl((Guid)record[MappingStorageTable.LinkedObjectTypesPairIdColumn.Name], this);
    }

    public IDictionary<Guid, MappingData> GetMappingDataFor(Guid connectionId, Guid objectAnchor)
    {
      // Passes an empty collection, so the filter array built below holds only the anchor filter.
      return GetMappingDataFor(connectionId, objectAnchor, UnifiedConnectorModel.Internal.EmptyArray<Guid>.Instance);
    }

    /// <summary>
    /// Finds every link of one object across all type pairs except the ignored ones. The result
    /// maps each type-pair id to the MappingData stored under it.
    /// </summary>
    public IDictionary<Guid, MappingData> GetMappingDataFor(Guid connectionId, Guid objectAnchor, ICollection<Guid> ignoredTypesPairIds)
    {
      if (ignoredTypesPairIds == null)
        throw new ArgumentNullException("ignoredTypesPairIds");

      // Slot 0 is the anchor filter, followed by one NotEqual filter per ignored id. For example,
      // two ignored ids a and b give three filters: anchor = objectAnchor, pair != a, pair != b.
      ColumnFilter[] filters = new ColumnFilter[ignoredTypesPairIds.Count + 1];
      filters[0] = new EqualColumnFilter(storageTable.GetAnchorColumn(connectionId), objectAnchor);

      // Starts at 1 because slot 0 is already taken. A duplicate ignored id only repeats an
      // identical filter.
      int i = 1;
      foreach (Guid ignoredTypesPairId in ignoredTypesPairIds)
        filters[i++] = new NotEqualColumnFilter(MappingStorageTable.LinkedObjectTypesPairIdColumn, ignoredTypesPairId);

      // ToDictionary reads all rows before the using blocks close, so the lock is released with
      // the results in memory. If two rows for this anchor shared a type pair, ToDictionary would
      // throw ArgumentException. SaveMappingData avoids that for the rows it writes by deleting
      // the anchor's rows in that pair before inserting.
      using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
      using (dbConnection.SetLock(storageTable.TableName, DbLockMode.Shared))
        return dbConnection.Select(storageTable.TableName, filters).ToDictionary((record) => (Guid)record[MappingStorageTable.LinkedObjectTypesPairIdColumn.Name], CreateMappingData);
    }

    /// <summary>
    /// Replaces the links of both objects under this type pair with one new link. The checks reject
    /// the Unknown mapping type and empty anchors before anything is deleted.
    /// </summary>
    public void SaveMappingData(MappingData data, Guid linkedObjectTypesPairId)
    {
      // All three checks run before a connection is opened, so rejected data takes no lock and
      // changes nothing.
      if (data.MappingType == QcMappingType.Unknown)
        throw new InvalidOperationException("MappingType is not specified");
      if (data.Anchor[connection1Id] == Guid.Empty)
        throw new InvalidOperationException(string.Format("Anchor for connection with id '{0}' is not specified", connection1Id));
      if (data.Anchor[connection2Id] == Guid.Empty)
        throw new InvalidOperationException(string.Format("Anchor for connection with id '{0}' is not specified", connection2Id));

      // The exclusive lock keeps readers out between the deletes and the insert. tran.Commit is
      // reached only if every step succeeds.
      using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
      using (dbConnection.SetLock(storageTable.TableName, DbLockMode.Exclusive))
      using (IQcDbTransaction tran = dbConnection.BeginTransaction())
      {
        // Removing every link of both anchors in this pair keeps each object linked to at most one
        // counterpart. For example, with A–B and C–D stored, saving A–D deletes both rows and
        // leaves only A–D, so B and C end up unlinked.
        UnmapObject(connection1Id, data.Anchor[connection1Id], linkedObjectTypesPairId, dbConnection);
        UnmapObject(connection2Id, data.Anchor[connection2Id], linkedObjectTypesPairId, dbConnection);

        // The Id column is not set on the record. The identity returned by the insert is not kept.
        TableRecord record = CreateTableRecord(data, linkedObjectTypesPairId);
        dbConnection.InsertTableRecordReturnScopeIdentity<long>(storageTable.TableName, record);

        tran.Commit();
      }
    }

    /// <summary>
    /// Narrows the lookup to one type pair. FirstOrDefault returns the first match, or the default
    /// of MappingData when no row has this anchor in the pair.
    /// </summary>
    public MappingData GetMappingDataFor(Guid connectionId, Guid objectAnchor, Guid linkedObjectTypesPairId)
    {
      // Both filters are equality filters: the anchor column chosen by connectionId, and the
      // type-pair id.
      EqualColumnFilter[] filters = new[] { new EqualColumnFilter(storageTable.GetAnchorColumn(connectionId), objectAnchor), new EqualColumnFilter(MappingStorageTable.LinkedObjectTypesPairIdColumn, linkedObjectTypesPairId) };

      using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
      using (dbConnection.SetLock(storageTable.TableName, DbLockMode.Shared))
        return dbConnection.Select(storageTable.TableName, filters).Select(CreateMappingData).FirstOrDefault();
    }

    /// <summary>
    /// Streams every link of one type pair, converting each record as it is read. As with
    /// GetAllNotEmptySubstorages, the connection and shared lock last as long as the enumeration.
    /// </summary>
    public IEnumerable<MappingData> GetAllMappingData(Guid linkedObjectTypesPairId)
    {
      using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
      using (dbConnection.SetLock(storageTable.TableName, DbLockMode.Shared))
        foreach (IDataRecord record in dbConnection.Select(storageTable.TableName, new EqualColumnFilter(MappingStorageTable.LinkedObjectTypesPairIdColumn, linkedObjectTypesPairId)))
          yield return CreateMappingData(record);
    }

    /// <summary>
    /// Deletes every row that holds either anchor in this type pair, not only the row linking the
    /// two. For example, with A–B and C–D stored, unmapping A–D removes both rows. MappingType is
    /// not checked, unlike in SaveMappingData.
    /// </summary>
    public void Unmap(MappingData data, Guid linkedObjectTypesPairId)
    {
      if (data.Anchor[connection1Id] == Guid.Empty)
        throw new InvalidOperationException(string.Format("Anchor for connection with id '{0}' is not specified", connection1Id));
      if (data.Anchor[connection2Id] == Guid.Empty)
        throw new InvalidOperationException(string.Format("Anchor for connection with id '{0}' is not specified", connection2Id));

      // Both deletes run in one transaction under an exclusive lock, so readers never see only one
      // side removed.
      using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
      using (dbConnection.SetLock(storageTable.TableName, DbLockMode.Exclusive))
      using (IQcDbTransaction tran = dbConnection.BeginTransaction())
      {
        UnmapObject(connection1Id, data.Anchor[connection1Id], linkedObjectTypesPairId, dbConnection);
        UnmapObject(connection2Id, data.Anchor[connection2Id], linkedObjectTypesPairId, dbConnection);
        tran.Commit();
      }
    }

    /// <summary>
    /// Deletes all rows of one object in one type pair as a single delete statement, with no
    /// transaction around it.
    /// </summary>
    public void UnmapObject(Guid connectionId, Guid objectAnchor, Guid linkedObjectTypesPairId)
    {
      using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
      using (dbConnection.SetLock(storageTable.TableName, DbLockMode.Exclusive))
        UnmapObject(connectionId, objectAnchor, linkedObjectTypesPairId, dbConnection);
    }

    /// <summary>
    /// Deletes all rows of the type pair in one statement. Only the mapping table is touched.
    /// </summary>
    public void UnmapAll(Guid linkedObjectTypesPairId)
    {
      // The filter is on the type-pair id alone, so anchors and mapping types do not matter.
      EqualColumnFilter filter = new EqualColumnFilter(MappingStorageTable.LinkedObjectTypesPairIdColumn, linkedObjectTypesPairId);

      using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
      using (dbConnection.SetLock(storageTable.TableName, DbLockMode.Exclusive))
        dbConnection.DeleteFrom(storageTable.TableName, filter);
    }

    /// <summary>
    /// Stores merged values for one attribute pair of an existing link. The key's two anchors and
    /// the type pair locate the mapping row, and the two attribute names pick the merge row.
    /// </summary>
    public void SaveMergingData(MergingDataKey key, QcMergedAttributeValues mergedAttributeValues, Guid linkedObjectTypesPairId)
    {
      if (key.Anchor[connection1Id] == Guid.Empty)
        throw new InvalidOperationException(string.Format("Anchor for connection with id '{0}' is not specified", connection1Id));
      if (key.Anchor[connection2Id] == Guid.Empty)
        throw new InvalidOperationException(string.Format("Anchor for connection with id '{0}' is not specified", connection2Id));
      // A null name fails here as well as an empty one, because IsNullOrEmpty covers both.
      if (string.IsNullOrEmpty(key.AttributeName[connection1Id]))
        throw new InvalidOperationException(string.Format("Attribute name for connection with id '{0}' is not specified", connection1Id));
      if (string.IsNullOrEmpty(key.AttributeName[connection2Id]))
        throw new InvalidOperationException(string.Format("Attribute name for connection with id '{0}' is not specified", connection2Id));

      // The mapping table is locked exclusively for both the Id lookup and the merge write. No
      // separate lock is taken on the merge table name.
      using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
      using (dbConnection.SetLock(storageTable.TableName, DbLockMode.Exclusive))
      {
        // If no row links exactly these two anchors under the type pair, the method returns
        // without writing and without error.
        long? mappingDataId = GetMappingDataId(key, linkedObjectTypesPairId, dbConnection);
        if (mappingDataId != null)
        {
          // The record covers all merge columns. Only the mapping Id, the two attribute names and
          // the XML value are set.
          TableRecord record = new TableRecord(mergeTable.Columns);
          record.SetColumnValue(MergeStorageTable.MappingDataIdColumn, mappingDataId);
          record.SetColumnValue(mergeTable.GetAttributeNameColumn(connection1Id), key.AttributeName[connection1Id]);
          record.SetColumnValue(mergeTable.GetAttributeNameColumn(connection2Id), key.AttributeName[connection2Id]);
          // XmlTools serialises the values to a string, and GetMergingData reads them back with
          // CreateFromXmlString.
          record.SetColumnValue(MergeStorageTable.MergedValueColumn, XmlTools.GetXmlRepresentation(mergedAttributeValues));

          // These three columns are the match key handed to UpdateOrInsertTableRecord: both
          // attribute names and the mapping row Id. The merged XML is the one column outside the
          // key.
          TableColumn[] uniqueColumns = new[] { mergeTable.GetAttributeNameColumn(connection1Id), mergeTable.GetAttributeNameColumn(connection2Id), MergeStorageTable.MappingDataIdColumn };
          dbConnection.UpdateOrInsertTableRecord(mergeTable.TableName, record, uniqueColumns);
        }
      }
    }

    /// <summary>
    /// Reads back what SaveMergingData stored under the same key and type pair. It returns null
    /// when no link matches, no merge row matches, or the stored XML is null or empty.
    /// </summary>
    public QcMergedAttributeValues GetMergingData(MergingDataKey key, Guid linkedObjectTypesPairId)
    {
      // These are the same four checks as in SaveMergingData, so an incomplete key throws here too
      // instead of returning null.
      if (key.Anchor[connection1Id] == Guid.Empty)
        throw new InvalidOperationException(string.Format("Anchor for connection with id '{0}' is not specified", connection1Id));
      if (key.Anchor[connection2Id] == Guid.Empty)
        throw new InvalidOperationException(string.Format("Anchor for connection with id '{0}' is not specified", connection2Id));
      if (string.IsNullOrEmpty(key.AttributeName[connection1Id]))
        throw new InvalidOperationException(string.Format("Attribute name for connection with id '{0}' is not specified", connection1Id));
      if (string.IsNullOrEmpty(key.AttributeName[connection2Id]))
        throw new InvalidOperationException(string.Format("Attribute name for connection with id '{0}' is not specified", connection2Id));

      // A shared lock on the mapping table covers both the Id lookup and the merge-table read.
      using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
      using (dbConnection.SetLock(storageTable.TableName, DbLockMode.Shared))
      {
        long? mappingDataId = GetMappingDataId(key, linkedObjectTypesPairId, dbConnection);
        if (mappingDataId != null)
        {
          // These filters are the same columns as the uniqueColumns in SaveMergingData. For
          // example, values saved for names (X, Y) on mapping row 42 are found only with X, Y and
          // 42 together.
          EqualColumnFilter[] filters = new EqualColumnFilter[] { new EqualColumnFilter(mergeTable.GetAttributeNameColumn(connection1Id), key.AttributeName[connection1Id]), new EqualColumnFilter(mergeTable.GetAttributeNameColumn(connection2Id), key.AttributeName[connection2Id]), new EqualColumnFilter(MergeStorageTable.MappingDataIdColumn, mappingDataId) };
          string xmlString = dbConnection.SelectScalar<string>(mergeTable.TableName, MergeStorageTable.MergedValueColumn, filters);
          // A null or empty scalar is treated the same as a missing merge row.
          if (!string.IsNullOrEmpty(xmlString))
            return XmlTools.CreateFromXmlString<QcMergedAttributeValues>(xmlString);
        }
      }
      // Every not-found path ends here: no link, no merge row, or empty XML.
      return null;
    }

    /// <summary>
    /// Returns the first connection id; Connection2Id below returns the second. All MappingData
    /// anchors here are keyed by these two ids.
    /// </summary>
    internal Guid Connection1Id
    {
      get
      {
        return connection1Id;
      }
    }

    internal Guid Connection2Id
    {
      get
      {
        return connection2Id;
      }
    }

    /// <summary>
    /// Runs on the caller's connection, so the caller decides any transaction around it. The
    /// mapping table is created before the merge table that is built over it.
    /// </summary>
    internal void CreateTables(IQcDbConnection dbConnection)
    {
      dbConnection.CreateTable(storageTable);
      dbConnection.CreateTable(mergeTable);
    }

    /// <summary>
    /// Drops the tables in the reverse order of CreateTables: the merge table first, then the
    /// mapping table.
    /// </summary>
    internal void DropTables(IQcDbConnection dbConnection)
    {
      dbConnection.DropTable(mergeTable);
      dbConnection.DropTable(storageTable);
    }

    /// <summary>
    /// Copies the stored links of one type pair into a per-run MappedTable, as pairs of
    /// import-table row ids marked as already mapped. It then flags imported objects that appear as
    /// an anchor in any stored link of that pair.
    /// </summary>
    internal void InsertAlreadyMappedObjects(Guid linkedObjectTypesPairId, MappedTable toTable, ImportExecutionStorage sourceImportStorage, ImportExecutionStorage targetImportStorage, IQcDbConnection dbConnection)
    {
      // t1 is the set of stored links of the type pair. A link is inserted only when both anchors
      // match an import row by objectId whose isFiltered is null, and the inserted ids are import
      // row ids (t2.id, t3.id), not anchors. The two updates set the previously-mapped flag on any
      // import row whose objectId is a stored anchor, whatever its isFiltered value and whether or
      // not its counterpart was imported. For example, with link A–B and B filtered, no
      // MappedTable row is written, but A is flagged.
      QueryBuilder builder = new QueryBuilder(
        @"insert into [$mappedTable](sourceId, targetId, mappingType, isAlreadyMapped)
                  select t2.id as sourceId, t3.id as targetId, t1.mappingType, 1 from
                  (select * from [$mappingStorageTable] where linkedObjectTypesPairId = @linkedObjectTypesPairId) as t1
                  inner join [$sourceImportStorageTable] t2 on t2.isFiltered is null and t2.objectId = t1.$sourceAnchorColumn
                  inner join [$targetImportStorageTable] t3 on t3.isFiltered is null and t3.objectId = t1.$targetAnchorColumn

                  update [$sourceImportStorageTable] set $previouslyMappedColumn = 1 where exists
                  (select 1 from [$mappingStorageTable] t1 where linkedObjectTypesPairId = @linkedObjectTypesPairId and t1.$sourceAnchorColumn = [$sourceImportStorageTable].objectId)
                
                  update [$targetImportStorageTable] set $previouslyMappedColumn = 1 where exists
                  (select 1 from [$mappingStorageTable] t1 where linkedObjectTypesPairId = @linkedObjectTypesPairId and t1.$targetAnchorColumn = [$targetImportStorageTable].objectId)
                ");
      
      // Each $ token in the query text is paired here with a table or column name. The type-pair
      // id is passed separately as an SQL parameter.
      builder.AddParameter("$mappedTable", toTable.TableName);
      builder.AddParameter("$mappingStorageTable", storageTable.TableName);
      builder.AddParameter("$sourceImportStorageTable", sourceImportStorage.ImportTable.TableName);
      builder.AddParameter("$targetImportStorageTable", targetImportStorage.ImportTable.TableName);
      // Anchor columns are chosen from each storage's ConnectionId. So which stored anchor acts as
      // source or target follows the import storages, not the order of connection1Id and
      // connection2Id.
      builder.AddParameter("$sourceAnchorColumn", storageTable.GetAnchorColumn(sourceImportStorage.ConnectionId).Name);
      builder.AddParameter("$targetAnchorColumn", storageTable.GetAnchorColumn(targetImportStorage.ConnectionId).Name);
      builder.AddParameter("$previouslyMappedColumn", ImportDataTable.IsPreviouslyMappedColumn.Name);
      
      builder.AddParameter("$sourceIdColumn", MappedTable.SourceIdColumn.Name);
      builder.AddParameter("$targetIdColumn", MappedTable.TargetIdColumn.Name);

      string query = builder.GetParametrizedQuery();
      // This is the only value parameter, and all three statements in the batch use it.
      SqlParameter[] sqlParameters = new SqlParameter[] { new SqlParameter("@linkedObjectTypesPairId", linkedObjectTypesPairId) };

      // The shared lock covers the mapping table for the whole batch. Locks on the other tables
      // are left to the caller's connection.
      using (dbConnection.SetLock(storageTable.TableName, DbLockMode.Shared))
        dbConnection.ExecuteNonQuery(query, sqlParameters);
    }

    /// <summary>
    /// Copies links stored under the shared rule's SharedLinkedObjectTypesPairId into the
    /// MappedTable with mapping type SharedMapping. Anchor columns are found by translating each
    /// import storage's connection id through the rule. No isAlreadyMapped value is written and no
    /// import rows are flagged.
    /// </summary>
    internal void InsertAlreadyMappedObjectsToSharedMappedTable(SharedMappingSettings sharedMappingRule, MappedTable toTable, ImportExecutionStorage sharedSourceImportStorage, ImportExecutionStorage sharedTargetImportStorage, IQcDbConnection dbConnection)
    {
      // The not exists clauses skip a link when its source import row or its target import row
      // already has a row in the mapped table. For example, if InsertAlreadyMappedObjects already
      // placed source row 7, a shared link from 7 is dropped.
      QueryBuilder builder = new QueryBuilder(
        @"insert into [$mappedTable](sourceId, targetId, mappingType)
                  select t2.id as sourceId, t3.id as targetId, $mappingType from
                  (select * from [$mappingStorageTable] where linkedObjectTypesPairId = @sharedLinkedObjectTypesPairId) as t1
                  inner join [$sourceImportStorageTable] t2 on t2.isFiltered is null and t2.objectId = t1.$sourceAnchorColumn
                  inner join [$targetImportStorageTable] t3 on t3.isFiltered is null and t3.objectId = t1.$targetAnchorColumn
                  where not exists
                  (select 1 from [$mappedTable] checkExistingTable where checkExistingTable.sourceId = t2.id)
                  and not exists
                  (select 1 from [$mappedTable] checkExistingTable where checkExistingTable.targetId = t3.id)
                ");

      builder.AddParameter("$mappedTable", toTable.TableName);
      builder.AddParameter("$mappingStorageTable", storageTable.TableName);
      builder.AddParameter("$sourceImportStorageTable", sharedSourceImportStorage.ImportTable.TableName);
      builder.AddParameter("$targetImportStorageTable", sharedTargetImportStorage.ImportTable.TableName);
      // If the storage's connection is the rule's Connection1Id, the anchor column of
      // SharedConnection1Id is used, and likewise for 2. Any other connection throws
      // InvalidOperationException before the query runs.
      builder.AddParameter("$sourceAnchorColumn", storageTable.GetAnchorColumn(GetMatchedConnectionId(sharedMappingRule, sharedSourceImportStorage.ConnectionId)).Name);
      builder.AddParameter("$targetAnchorColumn", storageTable.GetAnchorColumn(GetMatchedConnectionId(sharedMappingRule, sharedTargetImportStorage.ConnectionId)).Name);
      // The mapping type goes into the query text as the enum's byte value written as digits, not
      // as a parameter.
      builder.AddParameter("$mappingType", ((byte)QcMappingType.SharedMapping).ToString());

      string query = builder.GetParametrizedQuery();
      // Filters the stored links by the shared type-pair id, not the rule's own
      // LinkedObjectTypesPairId.
      SqlParameter[] sqlParameters = new SqlParameter[] { new SqlParameter("@sharedLinkedObjectTypesPairId",  sharedMappingRule.SharedLinkedObjectTypesPairId) };

      using (dbConnection.SetLock(storageTable.TableName, DbLockMode.Shared))
        dbConnection.ExecuteNonQuery(query, sqlParameters);
    }

    /// <summary>
    /// Uses the same joins and import filters as the MappedTable version, but inserts only the
    /// source and target import row ids. It writes no mapping type and flags no import rows.
    /// </summary>
    internal void InsertAlreadyMappedObjects(Guid linkedObjectTypesPairId, ClearMappingTable toTable, ImportExecutionStorage sourceImportStorage, ImportExecutionStorage targetImportStorage, IQcDbConnection dbConnection)
    {
      QueryBuilder builder = new QueryBuilder(
        @"insert into [$clearMappingTable](sourceId, targetId)
                  select t2.id as sourceId, t3.id as targetId from
                  (select * from [$mappingStorageTable] where linkedObjectTypesPairId = @linkedObjectTypesPairId) as t1
                  inner join [$sourceImportStorageTable] t2 on t2.isFiltered is null and t2.objectId = t1.$sourceAnchorColumn
                  inner join [$targetImportStorageTable] t3 on t3.isFiltered is null and t3.objectId = t1.$targetAnchorColumn
                ");

      builder.AddParameter("$clearMappingTable", toTable.TableName);
      builder.AddParameter("$mappingStorageTable", storageTable.TableName);
      builder.AddParameter("$sourceImportStorageTable", sourceImportStorage.ImportTable.TableName);
      builder.AddParameter("$targetImportStorageTable", targetImportStorage.ImportTable.TableName);
      builder.AddParameter("$sourceAnchorColumn", storageTable.GetAnchorColumn(sourceImportStorage.ConnectionId).Name);
      builder.AddParameter("$targetAnchorColumn", storageTable.GetAnchorColumn(targetImportStorage.ConnectionId).Name);

      string query = builder.GetParametrizedQuery();
      SqlParameter[] sqlParameters = new SqlParameter[] { new SqlParameter("@linkedObjectTypesPairId", linkedObjectTypesPairId) };

      using (dbConnection.SetLock(storageTable.TableName, DbLockMode.Shared))
        dbConnection.ExecuteNonQuery(query, sqlParameters);
    }

    /// <summary>
    /// Writes one dictionary row per stored link whose anchors both match an unfiltered import row.
    /// Each row holds the object id and systemEntry of both sides, tagged with the type-pair id.
    /// </summary>
    internal void InsertAlreadyMappedObjects(Guid linkedObjectTypesPairId, MappingDictionaryTable toTable, ImportExecutionStorage sourceImportStorage, ImportExecutionStorage targetImportStorage, IQcDbConnection dbConnection)
    {
      // Unlike the MappedTable versions, the output holds objectIds, which equal the stored
      // anchors, rather than row ids. @linkedObjectTypesPairId is both the filter and the value
      // inserted.
      QueryBuilder builder = new QueryBuilder(
        @"insert into [$mappingDictionaryTable](sourceObjectId, sourceObject, targetObjectId, targetObject, linkedObjectTypesPairId)
                  select sourceTable.objectId, sourceTable.systemEntry, targetTable.objectId, targetTable.systemEntry, @linkedObjectTypesPairId from
                    (select * from [$mappingStorageTable] where linkedObjectTypesPairId = @linkedObjectTypesPairId) as mt
                    inner join [$sourceImportStorageTable] sourceTable on sourceTable.isFiltered is null and sourceTable.objectId = mt.$sourceAnchorColumn
                    inner join [$targetImportStorageTable] targetTable on targetTable.isFiltered is null and targetTable.objectId = mt.$targetAnchorColumn
                ");

      builder.AddParameter("$mappingDictionaryTable", toTable.TableName);
      builder.AddParameter("$mappingStorageTable", storageTable.TableName);
      builder.AddParameter("$sourceImportStorageTable", sourceImportStorage.ImportTable.TableName);
      builder.AddParameter("$targetImportStorageTable", targetImportStorage.ImportTable.TableName);
      builder.AddParameter("$sourceAnchorColumn", storageTable.GetAnchorColumn(sourceImportStorage.ConnectionId).Name);
      builder.AddParameter("$targetAnchorColumn", storageTable.GetAnchorColumn(targetImportStorage.ConnectionId).Name);

      string query = builder.GetParametrizedQuery();
      SqlParameter[] sqlParameters = new SqlParameter[] { new SqlParameter("@linkedObjectTypesPairId", linkedObjectTypesPairId) };

      using (dbConnection.SetLock(storageTable.TableName, DbLockMode.Shared))
        dbConnection.ExecuteNonQuery(query, sqlParameters);
    }

    /// <summary>
    /// Reads links under the shared pair id, but tags the inserted rows with the rule's own
    /// LinkedObjectTypesPairId. A link is skipped when either object id already appears on the same
    /// side of the dictionary table, in rows of any type pair.
    /// </summary>
    internal void InsertAlreadyMappedObjectsToSharedMappedTable(SharedMappingSettings sharedMappingRule, MappingDictionaryTable toTable, ImportExecutionStorage sharedSourceImportStorage, ImportExecutionStorage sharedTargetImportStorage, IQcDbConnection dbConnection)
    {
      QueryBuilder builder = new QueryBuilder(
        @"insert into [$mappingDictionaryTable](sourceObjectId, sourceObject, targetObjectId, targetObject, linkedObjectTypesPairId)
                  select sourceTable.objectId, sourceTable.systemEntry, targetTable.objectId, targetTable.systemEntry, @linkedObjectTypesPairId from
                    (select * from [$mappingStorageTable] where linkedObjectTypesPairId = @sharedLinkedObjectTypesPairId) as mt
                    inner join [$sourceImportStorageTable] sourceTable on sourceTable.isFiltered is null and sourceTable.objectId = mt.$sourceAnchorColumn
                    inner join [$targetImportStorageTable] targetTable on targetTable.isFiltered is null and targetTable.objectId = mt.$targetAnchorColumn
                    where not exists
                    (select 1 from [$mappingDictionaryTable] checkExistingTable where checkExistingTable.sourceObjectId = sourceTable.objectId)
                    and not exists
                    (select 1 from [$mappingDictionaryTable] checkExistingTable where checkExistingTable.targetObjectId = targetTable.objectId)
                ");

      builder.AddParameter("$mappingDictionaryTable", toTable.TableName);
      builder.AddParameter("$mappingStorageTable", storageTable.TableName);
      builder.AddParameter("$sourceImportStorageTable", sharedSourceImportStorage.ImportTable.TableName);
      builder.AddParameter("$targetImportStorageTable", sharedTargetImportStorage.ImportTable.TableName);
      builder.AddParameter("$sourceAnchorColumn", storageTable.GetAnchorColumn(GetMatchedConnectionId(sharedMappingRule, sharedSourceImportStorage.ConnectionId)).Name);
      builder.AddParameter("$targetAnchorColumn", storageTable.GetAnchorColumn(GetMatchedConnectionId(sharedMappingRule, sharedTargetImportStorage.ConnectionId)).Name);

      string query = builder.GetParametrizedQuery();
      // Two value parameters: the rule's own pair id goes into the output column, and the shared
      // pair id filters the stored links.
      SqlParameter[] sqlParameters = new SqlParameter[] { new SqlParameter("@linkedObjectTypesPairId", sharedMappingRule.LinkedObjectTypesPairId), new SqlParameter("@sharedLinkedObjectTypesPairId", sharedMappingRule.SharedLinkedObjectTypesPairId) };

      using (dbConnection.SetLock(storageTable.TableName, DbLockMode.Shared))
        dbConnection.ExecuteNonQuery(query, sqlParameters);
    }

    /// <summary>
    /// The source side comes from the connector space and the target side from an import storage.
    /// Source rows match on the subspace's objectType and on objectId, with no isFiltered
    /// condition.
    /// </summary>
    internal void InsertAlreadyMappedObjects(Guid linkedObjectTypesPairId, MappingDictionaryTable toTable, ConnectorSubSpace sourceSubSpace, ImportExecutionStorage targetImportStorage, IQcDbConnection dbConnection)
    {
      QueryBuilder builder = new QueryBuilder(
        @"insert into [$mappingDictionaryTable](sourceObjectId, sourceObject, targetObjectId, targetObject, linkedObjectTypesPairId)
                  select sourceTable.objectId, sourceTable.systemEntry, targetTable.objectId, targetTable.systemEntry, @linkedObjectTypesPairId from
                    (select * from [$mappingStorageTable] where linkedObjectTypesPairId = @linkedObjectTypesPairId) as mt
                    inner join [$sourceConnectorSpaceTable] sourceTable on sourceTable.objectType = @sourceObjectType and sourceTable.objectId = mt.$sourceAnchorColumn
                    inner join [$targetImportStorageTable] targetTable on targetTable.isFiltered is null and targetTable.objectId = mt.$targetAnchorColumn
                ");

      builder.AddParameter("$mappingDictionaryTable", toTable.TableName);
      builder.AddParameter("$mappingStorageTable", storageTable.TableName);
      builder.AddParameter("$sourceConnectorSpaceTable", sourceSubSpace.MainTable.TableName);
      builder.AddParameter("$targetImportStorageTable", targetImportStorage.ImportTable.TableName);
      builder.AddParameter("$sourceAnchorColumn", storageTable.GetAnchorColumn(sourceSubSpace.ConnectionId).Name);
      builder.AddParameter("$targetAnchorColumn", storageTable.GetAnchorColumn(targetImportStorage.ConnectionId).Name);

      string query = builder.GetParametrizedQuery();
      // @sourceObjectType limits the connector-space join to one object type, so objects of other
      // types with the same id are not picked up.
      SqlParameter[] sqlParameters = new SqlParameter[] { new SqlParameter("@sourceObjectType", sourceSubSpace.ObjectType), new SqlParameter("@linkedObjectTypesPairId", linkedObjectTypesPairId) };

      // The subspace read lock is taken before the mapping table lock, and both are held while the
      // statement runs. The other connector-space variants use the same order.
      using (sourceSubSpace.SetReadLock(dbConnection))
      using (dbConnection.SetLock(storageTable.TableName, DbLockMode.Shared))
        dbConnection.ExecuteNonQuery(query, sqlParameters);
    }

    /// <summary>
    /// Shared-rule form of the connector-space source case. It reads links under the shared pair,
    /// tags output rows with the rule's own pair id, and skips object ids already on either side of
    /// the dictionary.
    /// </summary>
    internal void InsertAlreadyMappedObjectsToSharedMappedTable(SharedMappingSettings sharedMappingRule, MappingDictionaryTable toTable, ConnectorSubSpace sharedSourceSubSpace, ImportExecutionStorage sharedTargetImportStorage, IQcDbConnection dbConnection)
    {
      QueryBuilder builder = new QueryBuilder(
        @"insert into [$mappingDictionaryTable](sourceObjectId, sourceObject, targetObjectId, targetObject, linkedObjectTypesPairId)
                  select sourceTable.objectId, sourceTable.systemEntry, targetTable.objectId, targetTable.systemEntry, @linkedObjectTypesPairId from
                    (select * from [$mappingStorageTable] where linkedObjectTypesPairId = @sharedLinkedObjectTypesPairId) as mt
                    inner join [$sourceConnectorSpaceTable] sourceTable on sourceTable.objectType = @sourceObjectType and sourceTable.objectId = mt.$sourceAnchorColumn
                    inner join [$targetImportStorageTable] targetTable on targetTable.isFiltered is null and targetTable.objectId = mt.$targetAnchorColumn
                    where not exists
                    (select 1 from [$mappingDictionaryTable] checkExistingTable where checkExistingTable.sourceObjectId = sourceTable.objectId)
                    and not exists
                    (select 1 from [$mappingDictionaryTable] checkExistingTable where checkExistingTable.targetObjectId = targetTable.objectId)
                ");

      builder.AddParameter("$mappingDictionaryTable", toTable.TableName);
      builder.AddParameter("$mappingStorageTable", storageTable.TableName);
      builder.AddParameter("$sourceConnectorSpaceTable", sharedSourceSubSpace.MainTable.TableName);
      builder.AddParameter("$targetImportStorageTable", sharedTargetImportStorage.ImportTable.TableName);
      builder.AddParameter("$sourceAnchorColumn", storageTable.GetAnchorColumn(GetMatchedConnectionId(sharedMappingRule, sharedSourceSubSpace.ConnectionId)).Name);
      builder.AddParameter("$targetAnchorColumn", storageTable.GetAnchorColumn(GetMatchedConnectionId(sharedMappingRule, sharedTargetImportStorage.ConnectionId)).Name);

      string query = builder.GetParametrizedQuery();
      // Three parameters: the source object type, the rule's own pair id for the output, and the
      // shared pair id for the filter.
      SqlParameter[] sqlParameters = new SqlParameter[] { new SqlParameter("@sourceObjectType", sharedSourceSubSpace.ObjectType), new SqlParameter("@linkedObjectTypesPairId", sharedMappingRule.LinkedObjectTypesPairId), new SqlParameter("@sharedLinkedObjectTypesPairId", sharedMappingRule.SharedLinkedObjectTypesPairId) };

      using (sharedSourceSubSpace.SetReadLock(dbConnection))
      using (dbConnection.SetLock(storageTable.TableName, DbLockMode.Shared))
        dbConnection.ExecuteNonQuery(query, sqlParameters);
    }

    /// <summary>
    /// Mirror of the connector-space source case: the source is an unfiltered import row and the
    /// target is a connector-space row of the subspace's ObjectType.
    /// </summary>
    internal void InsertAlreadyMappedObjects(Guid linkedObjectTypesPairId, MappingDictionaryTable toTable, ImportExecutionStorage sourceImportStorage, ConnectorSubSpace targetSubSpace, IQcDbConnection dbConnection)
    {
      QueryBuilder builder = new QueryBuilder(
        @"insert into [$mappingDictionaryTable](sourceObjectId, sourceObject, targetObjectId, targetObject, linkedObjectTypesPairId)
                  select sourceTable.objectId, sourceTable.systemEntry, targetTable.objectId, targetTable.systemEntry, @linkedObjectTypesPairId from
                    (select * from [$mappingStorageTable] where linkedObjectTypesPairId = @linkedObjectTypesPairId) as mt
                    inner join [$sourceImportStorageTable] sourceTable on sourceTable.isFiltered is null and sourceTable.objectId = mt.$sourceAnchorColumn
                    inner join [$targetConnectorSpaceTable] targetTable on targetTable.objectType = @targetObjectType and targetTable.objectId = mt.$targetAnchorColumn
                ");

      builder.AddParameter("$mappingDictionaryTable", toTable.TableName);
      builder.AddParameter("$mappingStorageTable", storageTable.TableName);
      builder.AddParameter("$sourceImportStorageTable", sourceImportStorage.ImportTable.TableName);
      builder.AddParameter("$targetConnectorSpaceTable", targetSubSpace.MainTable.TableName);
      builder.AddParameter("$sourceAnchorColumn", storageTable.GetAnchorColumn(sourceImportStorage.ConnectionId).Name);
      builder.AddParameter("$targetAnchorColumn", storageTable.GetAnchorColumn(targetSubSpace.ConnectionId).Name);

      string query = builder.GetParametrizedQuery();
      SqlParameter[] sqlParameters = new SqlParameter[] { new SqlParameter("@targetObjectType", targetSubSpace.ObjectType), new SqlParameter("@linkedObjectTypesPairId", linkedObjectTypesPairId) };

      using (targetSubSpace.SetReadLock(dbConnection))
      using (dbConnection.SetLock(storageTable.TableName, DbLockMode.Shared))
        dbConnection.ExecuteNonQuery(query, sqlParameters);
    }

    /// <summary>
    /// Shared-rule form with the import storage as source and the connector space as target.
    /// Connection ids on both sides go through GetMatchedConnectionId, and object ids already in
    /// the dictionary are skipped.
    /// </summary>
    internal void InsertAlreadyMappedObjectsToSharedMappedTable(SharedMappingSettings sharedMappingRule, MappingDictionaryTable toTable, ImportExecutionStorage sharedSourceImportStorage, ConnectorSubSpace sharedTargetSubSpace, IQcDbConnection dbConnection)
    {
      QueryBuilder builder = new QueryBuilder(
        @"insert into [$mappingDictionaryTable](sourceObjectId, sourceObject, targetObjectId, targetObject, linkedObjectTypesPairId)
                  select sourceTable.objectId, sourceTable.systemEntry, targetTable.objectId, targetTable.systemEntry, @linkedObjectTypesPairId from
                    (select * from [$mappingStorageTable] where linkedObjectTypesPairId = @sharedLinkedObjectTypesPairId) as mt
                    inner join [$sourceImportStorageTable] sourceTable on sourceTable.isFiltered is null and sourceTable.objectId = mt.$sourceAnchorColumn
                    inner join [$targetConnectorSpaceTable] targetTable on targetTable.objectType = @targetObjectType and targetTable.objectId = mt.$targetAnchorColumn
                    where not exists
                    (select 1 from [$mappingDictionaryTable] checkExistingTable where checkExistingTable.sourceObjectId = sourceTable.objectId)
                    and not exists
                    (select 1 from [$mappingDictionaryTable] checkExistingTable where checkExistingTable.targetObjectId = targetTable.objectId)
                ");

      builder.AddParameter("$mappingDictionaryTable", toTable.TableName);
      builder.AddParameter("$mappingStorageTable", storageTable.TableName);
      builder.AddParameter("$sourceImportStorageTable", sharedSourceImportStorage.ImportTable.TableName);
      builder.AddParameter("$targetConnectorSpaceTable", sharedTargetSubSpace.MainTable.TableName);
      builder.AddParameter("$sourceAnchorColumn", storageTable.GetAnchorColumn(GetMatchedConnectionId(sharedMappingRule, sharedSourceImportStorage.ConnectionId)).Name);
      builder.AddParameter("$targetAnchorColumn", storageTable.GetAnchorColumn(GetMatchedConnectionId(sharedMappingRule, sharedTargetSubSpace.ConnectionId)).Name);

      string query = builder.GetParametrizedQuery();
      SqlParameter[] sqlParameters = new SqlParameter[] { new SqlParameter("@targetObjectType", sharedTargetSubSpace.ObjectType), new SqlParameter("@linkedObjectTypesPairId", sharedMappingRule.LinkedObjectTypesPairId), new SqlParameter("@sharedLinkedObjectTypesPairId", sharedMappingRule.SharedLinkedObjectTypesPairId) };

      using (sharedTargetSubSpace.SetReadLock(dbConnection))
      using (dbConnection.SetLock(storageTable.TableName, DbLockMode.Shared))
        dbConnection.ExecuteNonQuery(query, sqlParameters);
    }

    /// <summary>
    /// Both sides come from connector spaces, each matched on its own ObjectType and objectId. No
    /// isFiltered condition applies on either side.
    /// </summary>
    internal void InsertAlreadyMappedObjects(Guid linkedObjectTypesPairId, MappingDictionaryTable toTable, ConnectorSubSpace sourceSubSpace, ConnectorSubSpace targetSubSpace, IQcDbConnection dbConnection)
    {
      QueryBuilder builder = new QueryBuilder(
        @"insert into [$mappingDictionaryTable](sourceObjectId, sourceObject, targetObjectId, targetObject, linkedObjectTypesPairId)
                  select sourceTable.objectId, sourceTable.systemEntry, targetTable.objectId, targetTable.systemEntry, @linkedObjectTypesPairId from
                    (select * from [$mappingStorageTable] where linkedObjectTypesPairId = @linkedObjectTypesPairId) as mt
                    inner join [$sourceConnectorSpaceTable] sourceTable on sourceTable.objectType = @sourceObjectType and sourceTable.objectId = mt.$sourceAnchorColumn
                    inner join [$targetConnectorSpaceTable] targetTable on targetTable.objectType = @targetObjectType and targetTable.objectId = mt.$targetAnchorColumn
                ");

      builder.AddParameter("$mappingDictionaryTable", toTable.TableName);
      builder.AddParameter("$mappingStorageTable", storageTable.TableName);
      builder.AddParameter("$sourceConnectorSpaceTable", sourceSubSpace.MainTable.TableName);
      builder.AddParameter("$targetConnectorSpaceTable", targetSubSpace.MainTable.TableName);
      builder.AddParameter("$sourceAnchorColumn", storageTable.GetAnchorColumn(sourceSubSpace.ConnectionId).Name);
      builder.AddParameter("$targetAnchorColumn", storageTable.GetAnchorColumn(targetSubSpace.ConnectionId).Name);

      string query = builder.GetParametrizedQuery();
      SqlParameter[] sqlParameters = new SqlParameter[] { new SqlParameter("@sourceObjectType", sourceSubSpace.ObjectType), new SqlParameter("@targetObjectType", targetSubSpace.ObjectType), new SqlParameter("@linkedObjectTypesPairId", linkedObjectTypesPairId) };

      // Source subspace lock, then target subspace lock, then the mapping table lock. All three
      // are released after the statement.
      using (sourceSubSpace.SetReadLock(dbConnection))
      using (targetSubSpace.SetReadLock(dbConnection))
      using (dbConnection.SetLock(storageTable.TableName, DbLockMode.Shared))
        dbConnection.ExecuteNonQuery(query, sqlParameters);
    }

    /// <summary>
    /// Shared-rule form of the double connector-space case. Connection ids on both sides are
    /// translated through the rule, rows are tagged with the rule's own pair id, and object ids
    /// already present on either side are skipped.
    /// </summary>
    internal void InsertAlreadyMappedObjectsToSharedMappedTable(SharedMappingSettings sharedMappingRule, MappingDictionaryTable toTable, ConnectorSubSpace sharedSourceSubSpace, ConnectorSubSpace sharedTargetSubSpace, IQcDbConnection dbConnection)
    {
      QueryBuilder builder = new QueryBuilder(
        @"insert into [$mappingDictionaryTable](sourceObjectId, sourceObject, targetObjectId, targetObject, linkedObjectTypesPairId)
                  select sourceTable.objectId, sourceTable.systemEntry, targetTable.objectId, targetTable.systemEntry, @linkedObjectTypesPairId from
                    (select * from [$mappingStorageTable] where linkedObjectTypesPairId = @sharedLinkedObjectTypesPairId) as mt
                    inner join [$sourceConnectorSpaceTable] sourceTable on sourceTable.objectType = @sourceObjectType and sourceTable.objectId = mt.$sourceAnchorColumn
                    inner join [$targetConnectorSpaceTable] targetTable on targetTable.objectType = @targetObjectType and targetTable.objectId = mt.$targetAnchorColumn
                    where not exists
                    (select 1 from [$mappingDictionaryTable] checkExistingTable where checkExistingTable.sourceObjectId = sourceTable.objectId)
                    and not exists
                    (select 1 from [$mappingDictionaryTable] checkExistingTable where checkExistingTable.targetObjectId = targetTable.objectId)
                ");

      builder.AddParameter("$mappingDictionaryTable", toTable.TableName);
      builder.AddParameter("$mappingStorageTable", storageTable.TableName);
      builder.AddParameter("$sourceConnectorSpaceTable", sharedSourceSubSpace.MainTable.TableName);
      builder.AddParameter("$targetConnectorSpaceTable", sharedTargetSubSpace.MainTable.TableName);
      builder.AddParameter("$sourceAnchorColumn", storageTable.GetAnchorColumn(GetMatchedConnectionId(sharedMappingRule, sharedSourceSubSpace.ConnectionId)).Name);
      builder.AddParameter("$targetAnchorColumn", storageTable.GetAnchorColumn(GetMatchedConnectionId(sharedMappingRule, sharedTargetSubSpace.ConnectionId)).Name);

      string query = builder.GetParametrizedQuery();
      // Four parameters: the two object types, the rule's own pair id for the output, and the
      // shared pair id for the filter.
      SqlParameter[] sqlParameters = new SqlParameter[] { new SqlParameter("@sourceObjectType", sharedSourceSubSpace.ObjectType), new SqlParameter("@targetObjectType", sharedTargetSubSpace.ObjectType), new SqlParameter("@linkedObjectTypesPairId", sharedMappingRule.LinkedObjectTypesPairId), new SqlParameter("@sharedLinkedObjectTypesPairId", sharedMappingRule.SharedLinkedObjectTypesPairId) };

      using (sharedSourceSubSpace.SetReadLock(dbConnection))
      using (sharedTargetSubSpace.SetReadLock(dbConnection))
      using (dbConnection.SetLock(storageTable.TableName, DbLockMode.Shared))
        dbConnection.ExecuteNonQuery(query, sqlParameters);
    }

    /// <summary>
    /// Builds the insert row from both anchors, the type-pair id and the mapping type cast to byte.
    /// The Id column is left for the database to generate.
    /// </summary>
    private TableRecord CreateTableRecord(MappingData data, Guid linkedObjectTypesPairId)
    {
      TableRecord tableRecord = new TableRecord(storageTable.Columns);
      tableRecord.SetColumnValue(storageTable.GetAnchorColumn(connection1Id), data.Anchor[connection1Id]);
      tableRecord.SetColumnValue(storageTable.GetAnchorColumn(connection2Id), data.Anchor[connection2Id]);
      tableRecord.SetColumnValue(MappingStorageTable.LinkedObjectTypesPairIdColumn, linkedObjectTypesPairId);
      tableRecord.SetColumnValue(MappingStorageTable.MappingTypeColumn, (byte)data.MappingType);

      return tableRecord;
    }

    /// <summary>
    /// Reverses CreateTableRecord for one row. A DBNull in any of the three columns would make the
    /// unboxing cast throw InvalidCastException.
    /// </summary>
    private MappingData CreateMappingData(IDataRecord record)
    {
      MappingData mappingData = new MappingData();
      
      mappingData.Anchor[connection1Id] = (Guid)record[storageTable.GetAnchorColumn(connection1Id).Name];
      mappingData.Anchor[connection2Id] = (Guid)record[storageTable.GetAnchorColumn(connection2Id).Name];
      // The column is unboxed as byte first, then cast to the enum, matching the byte written in
      // CreateTableRecord.
      mappingData.MappingType = (QcMappingType)(byte)record[MappingStorageTable.MappingTypeColumn.Name];

      return mappingData;
    }
    
    /// <summary>
    /// Deletes on the caller's connection, so it runs inside whatever lock and transaction the
    /// caller holds. For example, SaveMappingData and Unmap call it twice in one transaction.
    /// </summary>
    private void UnmapObject(Guid connectionId, Guid objectAnchor, Guid linkedObjectTypesPairId, IQcDbConnection dbConnection)
    {
      EqualColumnFilter[] filters = new[] { new EqualColumnFilter(storageTable.GetAnchorColumn(connectionId), objectAnchor), new EqualColumnFilter(MappingStorageTable.LinkedObjectTypesPairIdColumn, linkedObjectTypesPairId) };
      dbConnection.DeleteFrom(storageTable.TableName, filters);
    }

    /// <summary>
    /// Translates a connection of the rule to its shared counterpart, for example Connection2Id to
    /// SharedConnection2Id. If connectionId equals both Connection1Id and Connection2Id, the first
    /// branch wins.
    /// </summary>
    private Guid GetMatchedConnectionId(SharedMappingSettings sharedMappingRule, Guid connectionId)
    {
      if (sharedMappingRule.Connection1Id == connectionId)
        return sharedMappingRule.SharedConnection1Id;
      else if (sharedMappingRule.Connection2Id == connectionId)
        return sharedMappingRule.SharedConnection2Id;
      else
        throw new InvalidOperationException(string.Format("Invalid connectionId: {0}", connectionId.ToString("N")));
    }

    /// <summary>
    /// Returns the Id of the row linking exactly these two anchors under the type pair, or null
    /// when there is none. A link from one of the anchors to a different object does not count.
    /// </summary>
    private long? GetMappingDataId(MergingDataKey key, Guid linkedObjectTypesPairId, IQcDbConnection dbConnection)
    {
      EqualColumnFilter[] filters = new EqualColumnFilter[] { new EqualColumnFilter(storageTable.GetAnchorColumn(connection1Id), key.Anchor[connection1Id]), new EqualColumnFilter(storageTable.GetAnchorColumn(connection2Id), key.Anchor[connection2Id]), new EqualColumnFilter(MappingStorageTable.LinkedObjectTypesPairIdColumn, linkedObjectTypesPairId) };
      long? mappingDataId = dbConnection.SelectScalar<long?>(storageTable.TableName, MappingStorageTable.IdColumn, filters);
      
      return mappingDataId;
    }

     private static readonly Logger log = LogManager.GetCurrentClassLogger();
  }
}
