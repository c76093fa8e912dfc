/*
 * Keeps pairings between object anchors from two connections in one database table, with each row
 * scoped by a linked-object-types pair id. Public methods that touch the database open their own
 * connection from the provider and lock the table before working: shared for reads, exclusive for
 * writes. SaveMappingData and Unmap also wrap their work in a transaction. The private UnmapObject
 * deletes rows for one anchor and one pair id, and save, unmap and the public single-object unmap
 * all use it. The internal InsertAlreadyMappedObjects overloads run on a caller-supplied
 * connection and copy stored pairs into execution-time tables by joining them with import storage
 * or connector space tables.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using JalneBex.Common.Operations;
using JalneBex.ConnectorSpace;
using JalneBex.ExecutionStorage;
using JalneBex.QcDbConnection;
using JalneBex.QcProjects.Tables;
using JalneBex.QcProjects.TableManagers;
using ColumnFilter = JalneBex.QcProjects.Tables.ColumnFilter;
using EqualColumnFilter = JalneBex.QcProjects.Tables.EqualColumnFilter;

namespace JalneBex.MappingStorage
{
  /// <summary>
  /// Serves one pair of connections; connection1Id and connection2Id select which anchor column of
  /// the storage table a value belongs to, through GetAnchorColumn.
  /// </summary>
  internal class MappingStorageImpl : IMappingStorage
  {
    private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Built from the same three ids passed to the constructor, it supplies the table name and
    /// column definitions used by every query and record below.
    /// </summary>
    private readonly MappingStorageTable storageTable;
    private readonly Guid linkedConnectionsPairId;
    private readonly Guid connection1Id;
    private readonly Guid connection2Id;
    /// <summary>
    /// Public methods open a fresh connection from this provider on each call, while the internal
    /// methods work on a connection handed in by the caller.
    /// </summary>
    private readonly IQcDbConnectionProvider connectionProvider;

    public MappingStorageImpl(Guid linkedConnectionsPairId, Guid connection1Id, Guid connection2Id, IQcDbConnectionProvider connectionProvider)
    {
      storageTable = new MappingStorageTable(linkedConnectionsPairId, connection1Id, connection2Id);
      this.linkedConnectionsPairId = linkedConnectionsPairId;
      this.connection1Id = connection1Id;
      this.connection2Id = connection2Id;
      this.connectionProvider = connectionProvider;
    }

    public Guid LinkedConnectionsPairId
    {
      get { return this.linkedConnectionsPairId; }
    }

    /// <summary>
    /// Nothing is read or checked here, so an id with no stored rows still yields a sub-storage,
    /// and a new wrapper is created on every call.
    /// </summary>
    public IMappingSubStorage GetSubStorage(Guid linkedObjectTypesPairId)
    {
      return new MappingSubStorageImpl(linkedObjectTypesPairId, this);
    }

    /// <summary>
    /// Because this is an iterator, the connection, the shared lock and the query only start when
    /// enumeration begins. They stay held until enumeration ends or the enumerator is disposed. An
    /// empty table yields nothing. Table and column names are formatted into the SQL text rather
    /// than passed as parameters.
    /// </summary>
    public IEnumerable<IMappingSubStorage> GetAllNotEmptySubstorages()
    {
      string sqlQuery = string.Format("select distinct [{1}] from [{0}]", this.storageTable.TableName, MappingStorageTable.LinkedObjectTypesPairIdColumn.Name);

      using (var dbConnection = this.connectionProvider.CreateDbConnection())
      using (var dbLock = dbConnection.SetLock(this.storageTable.TableName, DbLockMode.Shared)) 
      {
        foreach (var record in dbConnection.GetQueryResult(sqlQuery))
          yield return new MappingSubStorageImpl((Guid) record[MappingStorageTable.LinkedObjectTypesPairIdColumn.Name], this);
      }
    }

    /// <summary>
    /// All checks run before any connection is opened, so invalid data never reaches the database.
    /// Both anchors must be non-empty and the mapping type must be known.
    /// </summary>
    public void SaveMappingData(MappingData data, Guid linkedObjectTypesPairId)
    {
      if (data.MappingType == QcMappingType.Unknown)
        throw new InvalidOperationException("MappingType is not specified");
      if (data.Anchor[connection1Id] == Guid.Empty)
        throw new InvalidOperationException(string.Format("Anchor for connection with id '{0}' is not specified", connection1Id));
      if (data.Anchor[connection2Id] == Guid.Empty)
        throw new InvalidOperationException(string.Format("Anchor for connection with id '{0}' is not specified", connection2Id));

      // The exclusive lock is taken before the transaction begins, so no shared reader can see the
      // state between the deletions and the insert.
      using (var dbConnection = this.connectionProvider.CreateDbConnection())
      using (var dbLock = dbConnection.SetLock(this.storageTable.TableName, DbLockMode.Exclusive))
      using (var dbTran = dbConnection.BeginTransaction())
      {
        // Removing every existing row for either anchor first keeps each anchor in at most one row
        // per pair id. For example, with A1–B1 stored, saving A1–B2 deletes the A1–B1 row, deletes
        // any row holding B2, then inserts A1–B2.
        UnmapObject(connection1Id, data.Anchor[connection1Id], linkedObjectTypesPairId, dbConnection);
        UnmapObject(connection2Id, data.Anchor[connection2Id], linkedObjectTypesPairId, dbConnection);

        var tableRecord = CreateTableRecord(data, linkedObjectTypesPairId);
        dbConnection.InsertTableRecord(this.storageTable.TableName, tableRecord);

        // Commit is reached only when both deletions and the insert have completed without
        // throwing.
        dbTran.Commit();
      }
    }

    /// <summary>
    /// The anchor column is chosen by connectionId, so the same lookup works from either side of
    /// the pair. FirstOrDefault gives the default value when no row matches.
    /// </summary>
    public MappingData GetMappingDataFor(Guid connectionId, Guid objectAnchor, Guid linkedObjectTypesPairId)
    {
      var filters = new EqualColumnFilter[]{
        new EqualColumnFilter(this.storageTable.GetAnchorColumn(connectionId), objectAnchor),
        new EqualColumnFilter(MappingStorageTable.LinkedObjectTypesPairIdColumn, linkedObjectTypesPairId)
      };

      using (var dbConnection = this.connectionProvider.CreateDbConnection())
      using (var dbLock = dbConnection.SetLock(this.storageTable.TableName, DbLockMode.Shared))
      {
        // FirstOrDefault runs inside the using blocks, so rows are read while the connection and
        // the shared lock are still open.
        return dbConnection
          .Select(this.storageTable.TableName, filters)
          .Select(CreateMappingData)
          .FirstOrDefault();
      }
    }

    /// <summary>
    /// Unlike SaveMappingData, the mapping type is not checked. Deletion is by each anchor
    /// separately, so this also removes rows pairing either object with any other partner under the
    /// same pair id, not only the row linking the two.
    /// </summary>
    public void Unmap(MappingData data, Guid linkedObjectTypesPairId)
    {
      if (data.Anchor[connection1Id] == Guid.Empty)
        throw new InvalidOperationException(string.Format("Anchor for connection with id '{0}' is not specified", connection1Id));
      if (data.Anchor[connection2Id] == Guid.Empty)
        throw new InvalidOperationException(string.Format("Anchor for connection with id '{0}' is not specified", connection2Id));

      using (var dbConnection = this.connectionProvider.CreateDbConnection())
      using (var dbLock = dbConnection.SetLock(this.storageTable.TableName, DbLockMode.Exclusive))
      using (var dbTran = dbConnection.BeginTransaction())
      {
        UnmapObject(connection1Id, data.Anchor[connection1Id], linkedObjectTypesPairId, dbConnection);
        UnmapObject(connection2Id, data.Anchor[connection2Id], linkedObjectTypesPairId, dbConnection);

        dbTran.Commit();
      }
    }
    
    /// <summary>
    /// Runs a single delete under the exclusive lock, with no transaction.
    /// </summary>
    public void UnmapObject(Guid connectionId, Guid objectAnchor, Guid linkedObjectTypesPairId)
    {
      using (var dbConnection = this.connectionProvider.CreateDbConnection())
      using (var dbLock = dbConnection.SetLock(this.storageTable.TableName, DbLockMode.Exclusive))
      {
        UnmapObject(connectionId, objectAnchor, linkedObjectTypesPairId, dbConnection);
      }
    }

    /// <summary>
    /// Deletes every row for the pair id in one statement under the exclusive lock. If no rows
    /// match, it does nothing.
    /// </summary>
    public void UnmapAll(Guid linkedObjectTypesPairId)
    {
      var filter = new EqualColumnFilter(MappingStorageTable.LinkedObjectTypesPairIdColumn, linkedObjectTypesPairId);

      using (var dbConnection = this.connectionProvider.CreateDbConnection())
      using (var dbLock = dbConnection.SetLock(this.storageTable.TableName, DbLockMode.Exclusive))
      {
        dbConnection.DeleteFrom(this.storageTable.TableName, filter);
      }
    }

    internal Guid Connection1Id
    {
      get
      {
        return this.connection1Id;
      }
    }

    internal Guid Connection2Id
    {
      get
      {
        return this.connection2Id;
      }
    }
    
    /// <summary>
    /// Uses the caller's connection and takes no lock; the schema comes entirely from storageTable.
    /// </summary>
    internal void CreateTables(IQcDbConnection dbConnection)
    {
      dbConnection.CreateTable(this.storageTable);
    }

    internal void DropTables(IQcDbConnection dbConnection)
    {
      dbConnection.DropTable(this.storageTable);
    }

    /// <summary>
    /// Inserts a row for each stored pair whose source and target anchors both match unfiltered
    /// import rows (isFiltered null), tagging it isAlreadyMapped = 1. The two updates then flag
    /// import rows whose objectId appears in the stored mappings, without checking isFiltered or
    /// whether the other side matched. Example: with A1–B1 stored, A1 unfiltered in the source and
    /// B1 filtered in the target, no mapped row is inserted, but both A1 and B1 are flagged as
    /// previously mapped.
    /// </summary>
    internal void InsertAlreadyMappedObjects(Guid linkedObjectTypesPairId, MappedTable toTable, ImportExecutionStorage sourceImportStorage, ImportExecutionStorage targetImportStorage, IQcDbConnection dbConnection)
    {
      var queryBuilder = new QueryBuilder(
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
      // Table and column names go in through QueryBuilder tokens. The pair id is passed as a real
      // SqlParameter.
      queryBuilder.AddParameter("$mappedTable", toTable.TableName);
      queryBuilder.AddParameter("$mappingStorageTable", this.storageTable.TableName);
      queryBuilder.AddParameter("$sourceImportStorageTable", sourceImportStorage.ImportTable.TableName);
      queryBuilder.AddParameter("$targetImportStorageTable", targetImportStorage.ImportTable.TableName);
      // Anchor columns are picked by each import storage's connection id, so either connection of
      // the pair can act as source or target.
      queryBuilder.AddParameter("$sourceAnchorColumn", this.storageTable.GetAnchorColumn(sourceImportStorage.ConnectionId).Name);
      queryBuilder.AddParameter("$targetAnchorColumn", this.storageTable.GetAnchorColumn(targetImportStorage.ConnectionId).Name);
      queryBuilder.AddParameter("$previouslyMappedColumn", ImportDataTable.IsPreviouslyMappedColumn.Name);
      string sqlQuery = queryBuilder.GetParametrizedQuery();

      var sqlParams = new SqlParameter[]{
        new SqlParameter("@linkedObjectTypesPairId", linkedObjectTypesPairId)
      };

      // Only the mapping storage table is locked here, shared, for the length of the statement.
      using (var dbLock = dbConnection.SetLock(this.storageTable.TableName, DbLockMode.Shared))
        dbConnection.ExecuteNonQuery(sqlQuery, sqlParams);
    }

    /// <summary>
    /// Same join as the mapped-table overload, but it copies only the id pairs. It sets no mapping
    /// type and flags no import rows.
    /// </summary>
    internal void InsertAlreadyMappedObjects(Guid linkedObjectTypesPairId, ClearMappingTable toTable, ImportExecutionStorage sourceImportStorage, ImportExecutionStorage targetImportStorage, IQcDbConnection dbConnection)
    {
      var queryBuilder = new QueryBuilder(
        @"insert into [$clearMappingTable](sourceId, targetId)
                  select t2.id as sourceId, t3.id as targetId from
                  (select * from [$mappingStorageTable] where linkedObjectTypesPairId = @linkedObjectTypesPairId) as t1
                  inner join [$sourceImportStorageTable] t2 on t2.isFiltered is null and t2.objectId = t1.$sourceAnchorColumn
                  inner join [$targetImportStorageTable] t3 on t3.isFiltered is null and t3.objectId = t1.$targetAnchorColumn
                ");
      queryBuilder.AddParameter("$clearMappingTable", toTable.TableName);
      queryBuilder.AddParameter("$mappingStorageTable", this.storageTable.TableName);
      queryBuilder.AddParameter("$sourceImportStorageTable", sourceImportStorage.ImportTable.TableName);
      queryBuilder.AddParameter("$targetImportStorageTable", targetImportStorage.ImportTable.TableName);
      queryBuilder.AddParameter("$sourceAnchorColumn", this.storageTable.GetAnchorColumn(sourceImportStorage.ConnectionId).Name);
      queryBuilder.AddParameter("$targetAnchorColumn", this.storageTable.GetAnchorColumn(targetImportStorage.ConnectionId).Name);
      string sqlQuery = queryBuilder.GetParametrizedQuery();

      var sqlParams = new SqlParameter[]{
        new SqlParameter("@linkedObjectTypesPairId", linkedObjectTypesPairId)
      };

      using (var dbLock = dbConnection.SetLock(this.storageTable.TableName, DbLockMode.Shared))
        dbConnection.ExecuteNonQuery(sqlQuery, sqlParams);
    }

    /// <summary>
    /// Records each matched pair by object id along with the target row's systemEntry, and stamps
    /// every inserted row with the pair id.
    /// </summary>
    internal void InsertAlreadyMappedObjects(Guid linkedObjectTypesPairId, ReferencesDictionaryTable toTable, ImportExecutionStorage sourceImportStorage, ImportExecutionStorage targetImportStorage, IQcDbConnection dbConnection)
    {
      var queryBuilder = new QueryBuilder(
        @"insert into [$referencesDictionaryTable](sourceObjectId, targetObjectId, targetObject, linkedObjectTypesPairId)
                  select sourceTable.objectId, targetTable.objectId, targetTable.systemEntry, @linkedObjectTypesPairId from
                    (select * from [$mappingStorageTable] where linkedObjectTypesPairId = @linkedObjectTypesPairId) as mt
                    inner join [$sourceImportStorageTable] sourceTable on sourceTable.isFiltered is null and sourceTable.objectId = mt.$sourceAnchorColumn
                    inner join [$targetImportStorageTable] targetTable on targetTable.isFiltered is null and targetTable.objectId = mt.$targetAnchorColumn
                ");
      queryBuilder.AddParameter("$referencesDictionaryTable", toTable.TableName);
      queryBuilder.AddParameter("$mappingStorageTable", this.storageTable.TableName);
      queryBuilder.AddParameter("$sourceImportStorageTable", sourceImportStorage.ImportTable.TableName);
      queryBuilder.AddParameter("$targetImportStorageTable", targetImportStorage.ImportTable.TableName);
      queryBuilder.AddParameter("$sourceAnchorColumn", this.storageTable.GetAnchorColumn(sourceImportStorage.ConnectionId).Name);
      queryBuilder.AddParameter("$targetAnchorColumn", this.storageTable.GetAnchorColumn(targetImportStorage.ConnectionId).Name);
      string sqlQuery = queryBuilder.GetParametrizedQuery();

      var sqlParams = new SqlParameter[]{
        new SqlParameter("@linkedObjectTypesPairId", linkedObjectTypesPairId)
      };

      using (var dbLock = dbConnection.SetLock(this.storageTable.TableName, DbLockMode.Shared))
        dbConnection.ExecuteNonQuery(sqlQuery, sqlParams);
    }

    /// <summary>
    /// The source side comes from a connector space main table, narrowed by object type instead of
    /// the isFiltered check used for import tables.
    /// </summary>
    internal void InsertAlreadyMappedObjects(Guid linkedObjectTypesPairId, ReferencesDictionaryTable toTable, ConnectorSubSpace sourceSubSpace, ImportExecutionStorage targetImportStorage, IQcDbConnection dbConnection)
    {
      var queryBuilder = new QueryBuilder(
        @"insert into [$referencesDictionaryTable](sourceObjectId, targetObjectId, targetObject, linkedObjectTypesPairId)
                  select sourceTable.objectId, targetTable.objectId, targetTable.systemEntry, @linkedObjectTypesPairId from
                    (select * from [$mappingStorageTable] where linkedObjectTypesPairId = @linkedObjectTypesPairId) as mt
                    inner join [$sourceConnectorSpaceTable] sourceTable on sourceTable.objectType = @sourceObjectType and sourceTable.objectId = mt.$sourceAnchorColumn
                    inner join [$targetImportStorageTable] targetTable on targetTable.isFiltered is null and targetTable.objectId = mt.$targetAnchorColumn
                ");
      queryBuilder.AddParameter("$referencesDictionaryTable", toTable.TableName);
      queryBuilder.AddParameter("$mappingStorageTable", this.storageTable.TableName);
      queryBuilder.AddParameter("$sourceConnectorSpaceTable", sourceSubSpace.MainTable.TableName);
      queryBuilder.AddParameter("$targetImportStorageTable", targetImportStorage.ImportTable.TableName);
      queryBuilder.AddParameter("$sourceAnchorColumn", this.storageTable.GetAnchorColumn(sourceSubSpace.ConnectionId).Name);
      queryBuilder.AddParameter("$targetAnchorColumn", this.storageTable.GetAnchorColumn(targetImportStorage.ConnectionId).Name);
      string sqlQuery = queryBuilder.GetParametrizedQuery();

      var sqlParams = new SqlParameter[]{
        new SqlParameter("@sourceObjectType", sourceSubSpace.ObjectType),
        new SqlParameter("@linkedObjectTypesPairId", linkedObjectTypesPairId)
      };

      // The subspace read lock is taken before the mapping table lock and released after it,
      // because using blocks dispose in reverse order.
      using (sourceSubSpace.SetReadLock(dbConnection))
      using (var dbLock = dbConnection.SetLock(this.storageTable.TableName, DbLockMode.Shared))
        dbConnection.ExecuteNonQuery(sqlQuery, sqlParams);
    }

    /// <summary>
    /// Mirrors the previous overload: the target side comes from a connector space main table
    /// filtered by object type, and the source side from an unfiltered import table.
    /// </summary>
    internal void InsertAlreadyMappedObjects(Guid linkedObjectTypesPairId, ReferencesDictionaryTable toTable, ImportExecutionStorage sourceImportStorage, ConnectorSubSpace targetSubSpace, IQcDbConnection dbConnection)
    {
      var queryBuilder = new QueryBuilder(
        @"insert into [$referencesDictionaryTable](sourceObjectId, targetObjectId, targetObject, linkedObjectTypesPairId)
                  select sourceTable.objectId, targetTable.objectId, targetTable.systemEntry, @linkedObjectTypesPairId from
                    (select * from [$mappingStorageTable] where linkedObjectTypesPairId = @linkedObjectTypesPairId) as mt
                    inner join [$sourceImportStorageTable] sourceTable on sourceTable.isFiltered is null and sourceTable.objectId = mt.$sourceAnchorColumn
                    inner join [$targetConnectorSpaceTable] targetTable on targetTable.objectType = @targetObjectType and targetTable.objectId = mt.$targetAnchorColumn
                ");
      queryBuilder.AddParameter("$referencesDictionaryTable", toTable.TableName);
      queryBuilder.AddParameter("$mappingStorageTable", this.storageTable.TableName);
      queryBuilder.AddParameter("$sourceImportStorageTable", sourceImportStorage.ImportTable.TableName);
      queryBuilder.AddParameter("$targetConnectorSpaceTable", targetSubSpace.MainTable.TableName);
      queryBuilder.AddParameter("$sourceAnchorColumn", this.storageTable.GetAnchorColumn(sourceImportStorage.ConnectionId).Name);
      queryBuilder.AddParameter("$targetAnchorColumn", this.storageTable.GetAnchorColumn(targetSubSpace.ConnectionId).Name);
      string sqlQuery = queryBuilder.GetParametrizedQuery();

      var sqlParams = new SqlParameter[]{
        new SqlParameter("@targetObjectType", targetSubSpace.ObjectType),
        new SqlParameter("@linkedObjectTypesPairId", linkedObjectTypesPairId)
      };

      // The target subspace read lock wraps the shared lock on the mapping table for the whole
      // statement.
      using (targetSubSpace.SetReadLock(dbConnection))
      using (var dbLock = dbConnection.SetLock(this.storageTable.TableName, DbLockMode.Shared))
        dbConnection.ExecuteNonQuery(sqlQuery, sqlParams);
    }

    /// <summary>
    /// Both sides come from connector space main tables, each narrowed by its own object type
    /// parameter.
    /// </summary>
    internal void InsertAlreadyMappedObjects(Guid linkedObjectTypesPairId, ReferencesDictionaryTable toTable, ConnectorSubSpace sourceSubSpace, ConnectorSubSpace targetSubSpace, IQcDbConnection dbConnection)
    {
      var queryBuilder = new QueryBuilder(
        @"insert into [$referencesDictionaryTable](sourceObjectId, targetObjectId, targetObject, linkedObjectTypesPairId)
                  select sourceTable.objectId, targetTable.objectId, targetTable.systemEntry, @linkedObjectTypesPairId from
                    (select * from [$mappingStorageTable] where linkedObjectTypesPairId = @linkedObjectTypesPairId) as mt
                    inner join [$sourceConnectorSpaceTable] sourceTable on sourceTable.objectType = @sourceObjectType and sourceTable.objectId = mt.$sourceAnchorColumn
                    inner join [$targetConnectorSpaceTable] targetTable on targetTable.objectType = @targetObjectType and targetTable.objectId = mt.$targetAnchorColumn
                ");
      queryBuilder.AddParameter("$referencesDictionaryTable", toTable.TableName);
      queryBuilder.AddParameter("$mappingStorageTable", this.storageTable.TableName);
      queryBuilder.AddParameter("$sourceConnectorSpaceTable", sourceSubSpace.MainTable.TableName);
      queryBuilder.AddParameter("$targetConnectorSpaceTable", targetSubSpace.MainTable.TableName);
      queryBuilder.AddParameter("$sourceAnchorColumn", this.storageTable.GetAnchorColumn(sourceSubSpace.ConnectionId).Name);
      queryBuilder.AddParameter("$targetAnchorColumn", this.storageTable.GetAnchorColumn(targetSubSpace.ConnectionId).Name);
      string sqlQuery = queryBuilder.GetParametrizedQuery();

      var sqlParams = new SqlParameter[]{
        new SqlParameter("@sourceObjectType", sourceSubSpace.ObjectType),
        new SqlParameter("@targetObjectType", targetSubSpace.ObjectType),
        new SqlParameter("@linkedObjectTypesPairId", linkedObjectTypesPairId)
      };

      // Locks are taken in order: source subspace, then target subspace, then the mapping table.
      // They are released in reverse order.
      using (sourceSubSpace.SetReadLock(dbConnection))
      using (targetSubSpace.SetReadLock(dbConnection))
      using (var dbLock = dbConnection.SetLock(this.storageTable.TableName, DbLockMode.Shared))
        dbConnection.ExecuteNonQuery(sqlQuery, sqlParams);
    }

    /// <summary>
    /// Builds the row that SaveMappingData inserts. Each anchor goes into the column for its
    /// connection, and the mapping type is stored as a byte.
    /// </summary>
    private TableRecord CreateTableRecord(MappingData data, Guid linkedObjectTypesPairId)
    {
      var tableRecord = new TableRecord(this.storageTable.Columns);
      tableRecord.SetColumnValue(this.storageTable.GetAnchorColumn(connection1Id), data.Anchor[connection1Id]);
      tableRecord.SetColumnValue(this.storageTable.GetAnchorColumn(connection2Id), data.Anchor[connection2Id]);
      tableRecord.SetColumnValue(MappingStorageTable.LinkedObjectTypesPairIdColumn, linkedObjectTypesPairId);
      tableRecord.SetColumnValue(MappingStorageTable.MappingTypeColumn, (byte)data.MappingType);

      return tableRecord;
    }

    /// <summary>
    /// Reverses CreateTableRecord. The mapping type is unboxed to byte first and then converted, so
    /// a stored 2 becomes (QcMappingType)2 whatever the enum's underlying type is.
    /// </summary>
    private MappingData CreateMappingData(IDataRecord record)
    {
      var data = new MappingData();
      data.Anchor[connection1Id] = (Guid) record[this.storageTable.GetAnchorColumn(connection1Id).Name];
      data.Anchor[connection2Id] = (Guid)record[this.storageTable.GetAnchorColumn(connection2Id).Name];
      data.MappingType = (QcMappingType)(byte) record[MappingStorageTable.MappingTypeColumn.Name];

      return data;
    }

    /// <summary>
    /// Deletes rows that match both the anchor in the given connection's column and the pair id. It
    /// takes no lock and starts no transaction, so callers supply both through the connection they
    /// pass in.
    /// </summary>
    private void UnmapObject(Guid connectionId, Guid objectAnchor, Guid linkedObjectTypesPairId, IQcDbConnection dbConnection)
    {
      var filters = new EqualColumnFilter[]{
        new EqualColumnFilter(this.storageTable.GetAnchorColumn(connectionId), objectAnchor),
        new EqualColumnFilter(MappingStorageTable.LinkedObjectTypesPairIdColumn, linkedObjectTypesPairId)
      };

      dbConnection.DeleteFrom(this.storageTable.TableName, filters);
    }
  }
}
