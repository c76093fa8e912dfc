/*
 * Matches records from a source import table against records from a target import table and
 * records the pairs it finds in a mapped table. The import rows are read out as blanks, and once
 * filled they are bulk inserted into a mapping data table. Set-based SQL then inserts one-to-one
 * matches found by the rules, flags rows that have rule matches but no mapping as ambiguous, and
 * flags the remaining rows as not mapped. Manual mappings, undo and clear-mapping requests change
 * those same tables and flag columns. The remaining methods count or page through the results,
 * choosing the source or target table by connection id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using NLog;
using JalneBex.Common;
using JalneBex.Common.Operations;
using JalneBex.ConnectorModel;
using JalneBex.MappingStorage;
using JalneBex.QcDbConnection;
using JalneBex.QcProjects.BulkInsert;
using JalneBex.QcProjects.TableManagers;
using JalneBex.QcProjects.Tables;
using JalneBex.ServiceModel;

namespace JalneBex.ExecutionStorage
{
  /// <summary>
  /// Every method opens its own connection from the provider and disposes it before returning or,
  /// for the lazy readers, when enumeration ends.
  /// </summary>
  internal class MappingOperationsImpl: IMappingOperations
  {
    private static readonly Logger log = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Holds the confirmed source/target id pairs; its IsAlreadyMapped column splits new mappings
    /// (null) from already mapped ones (not null).
    /// </summary>
    private readonly MappedTable mappedTable;
    /// <summary>
    /// Holds the filled blanks from both sides, told apart by a side column (0 for source, 1 for
    /// target), plus one column per rule field.
    /// </summary>
    private readonly MappingDataTable mappingDataTable;
    /// <summary>
    /// Holds source/target id pairs queued for clear mapping; its row count is reported directly as
    /// the clear mapping operation count.
    /// </summary>
    private readonly ClearMappingTable clearMappingTable;
    private readonly ImportExecutionStorage sourceImportStorage;
    private readonly ImportExecutionStorage targetImportStorage;
    private readonly IQcDbConnectionProvider connectionProvider;

    /// <summary>
    /// Stores the dependencies as given, with no null checks, so a null argument only fails when a
    /// method first uses it.
    /// </summary>
    public MappingOperationsImpl(MappedTable mappedTable, MappingDataTable mappingDataTable, ClearMappingTable clearMappingTable, ImportExecutionStorage sourceImportStorage, ImportExecutionStorage targetImportStorage, IQcDbConnectionProvider connectionProvider)
    {
      this.mappedTable = mappedTable;
      this.mappingDataTable = mappingDataTable;
      this.clearMappingTable = clearMappingTable;
      this.sourceImportStorage = sourceImportStorage;
      this.targetImportStorage = targetImportStorage;
      this.connectionProvider = connectionProvider;
    }

    #region IMappingOperations implementation

    public IEnumerable<IMappingDataBlank> GetMappingDataBlanks(Guid connectionId)
    {
      // Throws ArgumentOutOfRangeException at once if the id matches neither side, because this
      // wrapper is not itself an iterator.
      return GetMappingDataBlanks(IsSourceSide(connectionId));
    }

    public void SaveFilledMappingDataBlanks(IEnumerable<IMappingDataBlank> filledMappingDataBlanks)
    {
      // The bulk inserter converts each blank through the converter built for mappingDataTable, so
      // the blanks must carry the columns that table's rules expect.
      using (var dbConnection = connectionProvider.CreateDbConnection())
      using (var filledMappingDataBlanksInserter = dbConnection.CreateBulkInserter(mappingDataTable, MappingDataBlankConverter.GetConverter(mappingDataTable)))
      {
        filledMappingDataBlanksInserter.BatchSize = 1000;
        filledMappingDataBlanksInserter.BulkInsertTimeout = 6000;
        filledMappingDataBlanksInserter.WriteToServer(new InternalAsyncIterator<IMappingDataBlank>(filledMappingDataBlanks));
      }
    }

    public void CalcAlreadyMappedObjects(IMappingSubStorage mappingSubStorage)
    {
      // Only the concrete sub-storage type can write the already mapped pairs, so any other
      // implementation is rejected.
      var subStorageImpl = mappingSubStorage as MappingSubStorageImpl;
      if (subStorageImpl == null)
      {
        throw new InvalidOperationException();
      }

      using (var dbConnection = connectionProvider.CreateDbConnection())
      {
        // Writes the already mapped pairs into mappedTable. UnmapAlreadyMappedObjects makes the
        // same call with clearMappingTable instead.
        subStorageImpl.InsertAlreadyMappedObjects(mappedTable, sourceImportStorage, targetImportStorage, dbConnection);
      }
    }

    /// <summary>
    /// With no rule columns no join can be built, so the insert is skipped. It must run before
    /// CalcMappingAmbiguities and CalcNotMappedObjects, because both exclude rows already present
    /// in mappedTable.
    /// </summary>
    public void CalcObjectsMappedByRules()
    {
      if (mappingDataTable.MappingColumns.Count > 0)
      {
        MapObjectsByRules();
      }
    }

    /// <summary>
    /// Flags ambiguity only for rows not yet in mappedTable, so rule mapping has to be finished
    /// first, or every matched row would be marked ambiguous.
    /// </summary>
    public void CalcMappingAmbiguities()
    {
      if (mappingDataTable.MappingColumns.Count > 0)
      {
        UpdateAmbiguityColumn();
      }
    }

    /// <summary>
    /// Skips rows that carry the ambiguity flag, so ambiguity must already be calculated, or those
    /// rows would get both flags.
    /// </summary>
    public void CalcNotMappedObjects()
    {
      UpdateNotMappedColumn();
    }

    public void SaveManualMappingOperation(IMappingOperation operation)
    {
      using (var dbConnection = connectionProvider.CreateDbConnection())
      {
        // Resolves each side's object identifier to the internal row id of its import table. If
        // either side is not found, nothing is written and no error is raised.
        int? sourceObjectId = FindObjectId(true, operation.Object[sourceImportStorage.ConnectionId].ObjectId, dbConnection);
        int? targetObjectId = FindObjectId(false, operation.Object[targetImportStorage.ConnectionId].ObjectId, dbConnection);

        if (sourceObjectId != null && targetObjectId != null)
        {
          // The mapped row and the cleared flags on both import rows are written together so that
          // the mapping and the flags stay consistent.
          using (var dbTransaction = dbConnection.BeginTransaction())
          {
            // No IsAlreadyMapped value is set, so the count queries below treat the pair as a new
            // mapping.
            TableRecord record = new TableRecord(mappedTable.Columns);
            record.SetColumnValue(MappedTable.SourceIdColumn, sourceObjectId);
            record.SetColumnValue(MappedTable.TargetIdColumn, targetObjectId);
            record.SetColumnValue(MappedTable.MappingTypeColumn, QcMappingType.ManualMapping);
            dbConnection.InsertTableRecord(mappedTable.TableName, record);
            var columns = new[]
              {
                new ColumnWithValue(ImportDataTable.IsNotMappedColumn, null),
                new ColumnWithValue(ImportDataTable.IsAmbiguityColumn, null)
              };
            dbConnection.UpdateTable(sourceImportStorage.ImportTable.TableName, columns, new EqualColumnFilter(ImportDataTable.IdColumn, sourceObjectId));
            dbConnection.UpdateTable(targetImportStorage.ImportTable.TableName, columns, new EqualColumnFilter(ImportDataTable.IdColumn, targetObjectId));
            dbTransaction.Commit();
          }
        }
      }
    }

    public void UndoMappingOperation(IMappingOperation operation)
    {
      // Only operations built by this class's readers carry the internal source and target row ids
      // needed for the updates and delete below.
      var mappingOperation = operation as TestModeMappingOperation;
      if (mappingOperation == null)
      {
        throw new InvalidOperationException();
      }

      using (var dbConnection = connectionProvider.CreateDbConnection())
      {
        int? sourceObjectId = mappingOperation.SourceObjectId;
        int? targetObjectId = mappingOperation.TargetObjectId;

        // Executed in one transaction because it is possible only full mapping can be undone
        using (var dbTransaction = dbConnection.BeginTransaction())
        {
          // Record for clear mapping sync can be added only if this operation uses already mapped objects
          if (mappingOperation.IsAlreadyMapped)
          {
            TableRecord record = new TableRecord(clearMappingTable.Columns);
            record.SetColumnValue(ClearMappingTable.SourceIdColumn, sourceObjectId);
            record.SetColumnValue(ClearMappingTable.TargetIdColumn, targetObjectId);
            dbConnection.InsertTableRecord(clearMappingTable.TableName, record);
          }

          // Both rows are flagged as not mapped again but keep any ambiguity flag. The delete
          // removes only the row matching both ids.
          var col = new ColumnWithValue(ImportDataTable.IsNotMappedColumn, true);
          dbConnection.UpdateTable(sourceImportStorage.ImportTable.TableName, col, new EqualColumnFilter(ImportDataTable.IdColumn, sourceObjectId));
          dbConnection.UpdateTable(targetImportStorage.ImportTable.TableName, col, new EqualColumnFilter(ImportDataTable.IdColumn, targetObjectId));
          dbConnection.DeleteFrom(mappedTable.TableName,
                                  new EqualColumnFilter(MappedTable.SourceIdColumn, sourceObjectId),
                                  new EqualColumnFilter(MappedTable.TargetIdColumn, targetObjectId));
          dbTransaction.Commit();
        }
      }
    }

    public void UnmapAlreadyMappedObjects(IMappingSubStorage mappingSubStorage)
    {
      var subStorageImpl = mappingSubStorage as MappingSubStorageImpl;
      if (subStorageImpl == null)
      {
        throw new InvalidOperationException();
      }

      using (var dbConnection = connectionProvider.CreateDbConnection())
      {
        subStorageImpl.InsertAlreadyMappedObjects(clearMappingTable, sourceImportStorage, targetImportStorage, dbConnection);
      }
    }

    /// <summary>
    /// The nullable flag picks the row set: null counts every mapped row, true counts new ones,
    /// false counts already mapped ones.
    /// </summary>
    public int GetAllMappingOperationsCount()
    {
      return GetMappingOperationsCount(null);
    }

    public int GetAlreadyMappedOperationsCount()
    {
      return GetMappingOperationsCount(false);
    }

    public int GetNewMappingOperationsCount()
    {
      return GetMappingOperationsCount(true);
    }

    public int GetClearMappingOperationsCount()
    {
      using (var dbConnection = connectionProvider.CreateDbConnection())
      {
        // clear mapping table always contains exactly the new clear mapping operations
        return dbConnection.SelectCount(clearMappingTable.TableName);
      }
    }

    public int GetAmbiguityObjectsCount(Guid connectionId)
    {
      // Throws ArgumentOutOfRangeException when the id belongs to neither side.
      var importStorage = IsSourceSide(connectionId) ? sourceImportStorage : targetImportStorage;
      // Counts rows whose ambiguity column holds any non-null value, not only the value 1.
      return importStorage.GetObjectsCount(new IsNotNullColumnFilter(ImportDataTable.IsAmbiguityColumn));
    }

    public int GetNotMappedObjectsCount(Guid connectionId)
    {
      var importStorage = IsSourceSide(connectionId) ? sourceImportStorage : targetImportStorage;
      return importStorage.GetObjectsCount(new IsNotNullColumnFilter(ImportDataTable.IsNotMappedColumn));
    }

    public IEnumerable<IMappingOperation> GetAllMappingOperations()
    {
      // Passes Guid.Empty safely because the connection id is resolved only when at least one
      // filter is supplied; -1 is handed on as the result limit.
      return GetMappingOperations(null, EmptyArray<PropertyFilter>.Instance, Guid.Empty, -1);
    }

    public IEnumerable<IMappingOperation> GetNewMappingOperations()
    {
      return GetMappingOperations(true, EmptyArray<PropertyFilter>.Instance, Guid.Empty, -1);
    }

    public IEnumerable<IMappingOperation> GetAlreadyMappedOperations()
    {
      return GetMappingOperations(false, EmptyArray<PropertyFilter>.Instance, Guid.Empty, -1);
    }

    public IEnumerable<IMappingOperation> GetClearMappingOperations()
    {
      return GetClearMappingOperations(EmptyArray<PropertyFilter>.Instance, Guid.Empty, -1);
    }

    public IEnumerable<IMappingOperation> GetAllMappingOperations(PropertyFilter[] filters, Guid filteredConnectionId, int topNumber)
    {
      return GetMappingOperations(null, filters, filteredConnectionId, topNumber);
    }

    public IEnumerable<IMappingOperation> GetNewMappingOperations(PropertyFilter[] filters, Guid filteredConnectionId, int topNumber)
    {
      return GetMappingOperations(true, filters, filteredConnectionId, topNumber);
    }

    public IEnumerable<IMappingOperation> GetAlreadyMappedOperations(PropertyFilter[] filters, Guid filteredConnectionId, int topNumber)
    {
      return GetMappingOperations(false, filters, filteredConnectionId, topNumber);
    }

    /// <summary>
    /// Deferred iterator: no SQL runs and no argument is checked until the first MoveNext. The
    /// connection then stays open until enumeration completes or the enumerator is disposed.
    /// </summary>
    public IEnumerable<IMappingOperation> GetClearMappingOperations(PropertyFilter[] filters, Guid filteredConnectionId, int topNumber)
    {
      // Using explicit connection and iterator for reading yielded items
      var sb = new StringBuilder();
      // The aliases sourceId, SourceObject, targetId and TargetObject are the names read back
      // below and the names the property filters target, so they must stay the same.
      sb.AppendFormat("select t3.{0} as sourceId, t3.{1} as SourceObject, t2.{0} as targetId, t2.{1} as TargetObject",
                      ImportDataTable.IdColumn.Name, ImportDataTable.SystemEntryColumn.Name);
      // t1 is the clear mapping table, t2 the target import table and t3 the source import table.
      // Inner joins drop queued pairs whose import row no longer exists.
      sb.AppendFormat(" from [{0}] t1 with(nolock)", clearMappingTable.TableName);
      sb.AppendFormat(" inner join [{0}] t2 with(nolock) on t1.{1} = t2.{2}", targetImportStorage.ImportTable.TableName, ClearMappingTable.TargetIdColumn.Name, ImportDataTable.IdColumn.Name);
      sb.AppendFormat(" inner join [{0}] t3 with(nolock) on t1.{1} = t3.{2}", sourceImportStorage.ImportTable.TableName, ClearMappingTable.SourceIdColumn.Name, ImportDataTable.IdColumn.Name);

      var query = sb.ToString();

      // Filters apply to the XML entry of one side only: SourceObject when filteredConnectionId is
      // the source connection, TargetObject otherwise. An unknown id throws, but only when filters
      // are non-empty.
      var queryColumnFilters = filters.Length > 0
                                 ? ColumnFilterUtils.CreateSystemEntryColumnFilters(filters, IsSourceSide(filteredConnectionId) ? "SourceObject" : "TargetObject").ToArray()
                                 : EmptyArray<ColumnFilter>.Instance;
      using (var dbConnection = connectionProvider.CreateDbConnection())
      {
        // The limit is set on the shared connection object before the query runs. The
        // parameterless overloads pass -1.
        dbConnection.SelectResultsLimit = topNumber;
        foreach (var record in dbConnection.GetFilteredQueryResult(query, queryColumnFilters))
        {
          var mappingOperation = new TestModeMappingOperation(sourceImportStorage.ConnectionId, targetImportStorage.ConnectionId);
          // Clear mapping rows have no stored mapping type, so the type is fixed here and
          // IsAlreadyMapped stays at its default.
          mappingOperation.MappingType = QcMappingType.ClearMapping;

          mappingOperation.SourceObjectId = (int)record["sourceId"];
          // The side's entry is stored as XML text and deserialized for each row. A null column
          // would fail the string cast.
          mappingOperation.SourceObject = XmlTools.CreateFromXmlString<SystemEntry>((string)record["SourceObject"]);

          mappingOperation.TargetObjectId = (int)record["targetId"];
          mappingOperation.TargetObject = XmlTools.CreateFromXmlString<SystemEntry>((string)record["TargetObject"]);

          yield return mappingOperation;
        }
      }
    }

    public IEnumerable<SystemEntry> GetAmbiguityObjects(Guid connectionId)
    {
      return GetAmbiguityObjects(connectionId, EmptyArray<PropertyFilter>.Instance, -1);
    }

    public IEnumerable<SystemEntry> GetNotMappedObjects(Guid connectionId)
    {
      return GetNotMappedObjects(connectionId, EmptyArray<PropertyFilter>.Instance, -1);
    }

    public IEnumerable<SystemEntry> GetNotMappedAndAmbiguityObjects(Guid connectionId)
    {
      return GetNotMappedAndAmbiguityObjects(connectionId, EmptyArray<PropertyFilter>.Instance, -1);
    }

    public IEnumerable<SystemEntry> GetAmbiguityObjects(Guid connectionId, PropertyFilter[] filters, int topNumber)
    {
      var importStorage = IsSourceSide(connectionId) ? sourceImportStorage : targetImportStorage;

      // Reuses the import storage reader with a non-null ambiguity flag filter, combined with the
      // caller's property filters and limit.
      return importStorage.GetObjects(new IsNotNullColumnFilter(ImportDataTable.IsAmbiguityColumn), filters, topNumber);
    }

    public IEnumerable<SystemEntry> GetNotMappedObjects(Guid connectionId, PropertyFilter[] filters, int topNumber)
    {
      var importStorage = IsSourceSide(connectionId) ? sourceImportStorage : targetImportStorage;

      return importStorage.GetObjects(new IsNotNullColumnFilter(ImportDataTable.IsNotMappedColumn), filters, topNumber);
    }

    public IEnumerable<SystemEntry> GetNotMappedAndAmbiguityObjects(Guid connectionId, PropertyFilter[] filters, int topNumber)
    {
      var importStorage = IsSourceSide(connectionId) ? sourceImportStorage : targetImportStorage;

      // The OR filter returns a row once even when both flags are set on it.
      var columnFilter = new OrColumnFilter(new[]
        {
          new IsNotNullColumnFilter(ImportDataTable.IsAmbiguityColumn),
          new IsNotNullColumnFilter(ImportDataTable.IsNotMappedColumn)
        });

      return importStorage.GetObjects(columnFilter, filters, topNumber);
    }

    #endregion IMappingOperations implementation

    /// <summary>
    /// Compares against the source connection first, so the source side wins if both storages share
    /// one id. Any other id, including Guid.Empty, throws.
    /// </summary>
    private bool IsSourceSide(Guid connectionId)
    {
      if (sourceImportStorage.ConnectionId.Equals(connectionId))
        return true;
      else if (targetImportStorage.ConnectionId.Equals(connectionId))
        return false;
      else
        throw new ArgumentOutOfRangeException("connectionId");
    }

    /// <summary>
    /// Iterator: the connection opens on the first MoveNext, not at the call. Rows with a non-null
    /// IsFiltered value are skipped, so only unfiltered objects become blanks.
    /// </summary>
    private IEnumerable<IMappingDataBlank> GetMappingDataBlanks(bool forSourceSide)
    {
      // Using explicit connection and iterator for reading yielded items
      string importTableName = forSourceSide ? sourceImportStorage.ImportTable.TableName : targetImportStorage.ImportTable.TableName;
      TableColumn[] columns = new[] { ImportDataTable.IdColumn, ImportDataTable.SystemEntryColumn };
      var filter = new IsNullColumnFilter(ImportDataTable.IsFilteredColumn);
      using (var dbConnection = connectionProvider.CreateDbConnection())
      {
        foreach (var record in dbConnection.Select(importTableName, columns, filter))
        {
          var id = (int)record[ImportDataTable.IdColumn.Name];
          var systemEntry = XmlTools.CreateFromXmlString<SystemEntry>((string)record[ImportDataTable.SystemEntryColumn.Name]);
          // The side flag carried by each blank is what lets the later SQL tell side 0 rows from
          // side 1 rows in the mapping data table.
          yield return new MappingDataBlank(id, systemEntry, forSourceSide);
        }
      }
    }

    /// <summary>
    /// newMapped true counts rows with a null IsAlreadyMapped column, false counts rows with a
    /// non-null one, and null counts the whole table. For example, with 5 mapped rows of which 2
    /// are already mapped, the results are 3, 2 and 5.
    /// </summary>
    private int GetMappingOperationsCount(bool? newMapped)
    {
      using (var dbConnection = connectionProvider.CreateDbConnection())
      {
        if (newMapped == true)
        {
          return dbConnection.SelectCount(mappedTable.TableName, new IsNullColumnFilter(MappedTable.IsAlreadyMappedColumn));
        }
        if (newMapped == false)
        {
          return dbConnection.SelectCount(mappedTable.TableName, new IsNotNullColumnFilter(MappedTable.IsAlreadyMappedColumn));
        }
        return dbConnection.SelectCount(mappedTable.TableName);
      }
    }

    /// <summary>
    /// Lazy like GetClearMappingOperations: the query text is built, filters are resolved and the
    /// connection is opened only when enumeration starts.
    /// </summary>
    private IEnumerable<IMappingOperation> GetMappingOperations(bool? newMapped, PropertyFilter[] filters, Guid filteredConnectionId, int topNumber)
    {
      var mappedObjectsQuery = GetMappedObjectsQuery(newMapped);
      var queryColumnFilters = filters.Length > 0
                                 ? ColumnFilterUtils.CreateSystemEntryColumnFilters(filters, IsSourceSide(filteredConnectionId) ? "SourceObject" : "TargetObject").ToArray()
                                 : EmptyArray<ColumnFilter>.Instance;
      using (var dbConnection = connectionProvider.CreateDbConnection())
      {
        dbConnection.SelectResultsLimit = topNumber;
        foreach (var record in dbConnection.GetFilteredQueryResult(mappedObjectsQuery, queryColumnFilters))
        {
          var mappingOperation = new TestModeMappingOperation(sourceImportStorage.ConnectionId, targetImportStorage.ConnectionId);

          mappingOperation.SourceObjectId = (int)record["sourceId"];
          mappingOperation.SourceObject = XmlTools.CreateFromXmlString<SystemEntry>((string)record["SourceObject"]);

          mappingOperation.TargetObjectId = (int)record["targetId"];
          mappingOperation.TargetObject = XmlTools.CreateFromXmlString<SystemEntry>((string)record["TargetObject"]);

          // The mapping type column is unboxed as a byte and then converted to the enum.
          mappingOperation.MappingType = (QcMappingType)(byte)record[MappedTable.MappingTypeColumn.Name];
          // Any non-null IsAlreadyMapped value marks the operation as already mapped. Undo relies
          // on this to decide whether to queue a clear mapping row.
          if (record[MappedTable.IsAlreadyMappedColumn.Name] != DBNull.Value)
          {
            mappingOperation.IsAlreadyMapped = true;
          }

          yield return mappingOperation;
        }
      }
    }

    /// <summary>
    /// t1 is mappedTable, t2 the target import table and t3 the source import table. The same null
    /// or not-null test on IsAlreadyMapped is appended to both join conditions; with newMapped true
    /// each ON clause ends in "and t1.&lt;column&gt; is null".
    /// </summary>
    private string GetMappedObjectsQuery(bool? newMapped)
    {
      var joinFilter = string.Empty;
      if (newMapped != null)
      {
        joinFilter = newMapped == true ? string.Format(" and t1.{0} is null", MappedTable.IsAlreadyMappedColumn.Name) : string.Format(" and t1.{0} is not null", MappedTable.IsAlreadyMappedColumn.Name);
      }

      var sb = new StringBuilder();
      sb.AppendFormat("select t3.{0} as sourceId, t3.{1} as SourceObject, t2.{0} as targetId, t2.{1} as TargetObject, t1.{2}, t1.{3}",
                      ImportDataTable.IdColumn.Name, ImportDataTable.SystemEntryColumn.Name, MappedTable.MappingTypeColumn.Name, MappedTable.IsAlreadyMappedColumn.Name);
      sb.AppendFormat(" from [{0}] t1 with(nolock)", mappedTable.TableName);
      sb.AppendFormat(" inner join [{0}] t2 with(nolock) on t1.{1} = t2.{2}", targetImportStorage.ImportTable.TableName, MappedTable.TargetIdColumn.Name, ImportDataTable.IdColumn.Name);
      sb.Append(joinFilter);
      sb.AppendFormat(" inner join [{0}] t3 with(nolock) on t1.{1} = t3.{2}", sourceImportStorage.ImportTable.TableName, MappedTable.SourceIdColumn.Name, ImportDataTable.IdColumn.Name);
      sb.Append(joinFilter);
      return sb.ToString();
    }

    /// <summary>
    /// Returns a condition like this
    /// <para>"t1.FirstName = t2.FirstName and t1.LastName = t2.LastName"</para>
    /// </summary>
    private string GetMappingCondition(MappingRuleColumns mappingRuleColumns)
    {
      // One clause per rule column, each requiring both sides to be non-null and equal, so rows
      // with NULL in a rule field never match. For columns A and B the result is "t1.A is not null
      // and t2.A is not null and t1.A = t2.A and t1.B is not null and t2.B is not null and t1.B =
      // t2.B".
      var conditions = new string[mappingRuleColumns.Count];

      int i = 0;
      foreach (TableColumn column in mappingRuleColumns)
      {
        var condition = string.Format("t1.{0} is not null and t2.{0} is not null and t1.{0} = t2.{0}", column.Name);
        conditions[i++] = condition;
      }

      return string.Join(" and ", conditions);
    }

    private void MapObjectsByRules()
    {
      // Keeps only unique pairs. The union removes duplicate candidates across rules. The first
      // grouping keeps sources with exactly one candidate target, and the second keeps targets
      // claimed by exactly one such source. Pairs whose source or target is already in mappedTable
      // are excluded. Example: source 1 matching targets 10 and 11 is dropped; sources 2 and 3
      // both matching 12 are dropped; source 4 matching only 13 is inserted.
      var qb = new QueryBuilder(@"insert into [$mappedTable] (sourceId, targetId, mappingType)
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

      qb.AddParameter("$mappedTable", mappedTable.TableName);
      // The mapping type is written as the enum's byte value, which is the form
      // GetMappingOperations reads back.
      qb.AddParameter("$mappingType", ((byte)QcMappingType.ByRule).ToString());
      qb.AddParameter("$sourceIdColumn", MappedTable.SourceIdColumn.Name);
      qb.AddParameter("$targetIdColumn", MappedTable.TargetIdColumn.Name);

      var mappingRuleList = new List<string>();
      // Each rule becomes one select of candidate source/target pairs, joining side 0 rows to side
      // 1 rows on all of that rule's columns. A pair found by any rule is a candidate.
      foreach (MappingRuleColumns mappingRule in mappingDataTable.MappingColumns)
      {
        var subRuleQb = new QueryBuilder(@"select t1.$idColumn as sourceId, t2.$idColumn as targetId from [$mappingDataTable] t1
                  inner join [$mappingDataTable] t2 on t1.$sideColumn=0 and t2.$sideColumn=1 and $subRuleList
                ");
        subRuleQb.AddParameter("$mappingDataTable", mappingDataTable.TableName);
        subRuleQb.AddParameter("$idColumn", MappingDataTable.IdColumn.Name);
        subRuleQb.AddParameter("$sideColumn", MappingDataTable.SideColumn.Name);
        subRuleQb.AddParameter("$subRuleList", GetMappingCondition(mappingRule));

        mappingRuleList.Add(subRuleQb.GetParametrizedQuery());
      }

      // The rules are combined with union rather than union all, so a pair matched by several
      // rules counts once in the grouping.
      qb.AddParameter("$mappingQuery", string.Join(" union ", mappingRuleList.ToArray()));
      var insertQuery = qb.GetParametrizedQuery();
      using (var dbConnection = connectionProvider.CreateDbConnection())
      {
        var count = dbConnection.ExecuteNonQuery(insertQuery);
      }
    }

    private void UpdateAmbiguityColumn()
    {
      using (var dbConnection = connectionProvider.CreateDbConnection())
      {
        // Each rule runs two updates, one per side. A row is flagged when that rule finds at least
        // one counterpart on the other side and the row itself is not in mappedTable. Flags from
        // earlier rules are never cleared.
        foreach (MappingRuleColumns mappingRule in mappingDataTable.MappingColumns)
        {
          string subRuleList = GetMappingCondition(mappingRule);

          // The source-side update joins side 0 rows to side 1 rows, and the target-side update
          // below swaps the sides. For example, a source row whose only rule match has a target
          // already claimed by another source is flagged here.
          var qb = new QueryBuilder(@"update [$sourceImportTable] set $ambiguityColumn = 1 from
                  (
                    select distinct t1.id from [$mappingDataTable] t1
                    inner join [$mappingDataTable] t2 
                    on t1.side=0 and t2.side=1
                    and not exists (select 1 from [$mappedTable] mt where mt.sourceId = t1.id)
                    and $subRuleList
                  ) as ambiguityByOneRule
                  where [$sourceImportTable].id = ambiguityByOneRule.id
                ");

          qb.AddParameter("$sourceImportTable", sourceImportStorage.ImportTable.TableName);
          qb.AddParameter("$ambiguityColumn", ImportDataTable.IsAmbiguityColumn.Name);
          qb.AddParameter("$mappingDataTable", mappingDataTable.TableName);
          qb.AddParameter("$mappedTable", mappedTable.TableName);

          qb.AddParameter("$subRuleList", subRuleList);

          string updateQuery = qb.GetParametrizedQuery();
          int updatedRowCount = dbConnection.ExecuteNonQuery(updateQuery);

          qb = new QueryBuilder(@"update [$targetImportTable] set $ambiguityColumn = 1 from
                  (
                    select distinct t1.id from [$mappingDataTable] t1
                    inner join [$mappingDataTable] t2 
                    on t1.side=1 and t2.side=0
                    and not exists (select 1 from [$mappedTable] mt where mt.targetId = t1.id)
                    and $subRuleList
                  ) as ambiguityByOneRule
                  where [$targetImportTable].id = ambiguityByOneRule.id
                ");

          qb.AddParameter("$targetImportTable", targetImportStorage.ImportTable.TableName);
          qb.AddParameter("$ambiguityColumn", ImportDataTable.IsAmbiguityColumn.Name);
          qb.AddParameter("$mappingDataTable", mappingDataTable.TableName);
          qb.AddParameter("$mappedTable", mappedTable.TableName);
          qb.AddParameter("$subRuleList", subRuleList);

          updateQuery = qb.GetParametrizedQuery();
          updatedRowCount = dbConnection.ExecuteNonQuery(updateQuery);
        }
      }
    }

    private void UpdateNotMappedColumn()
    {
      using (var dbConnection = connectionProvider.CreateDbConnection())
      {
        // A row is marked not mapped only when it is unfiltered, carries no ambiguity flag and has
        // no entry in mappedTable. The target-side update below applies the same test using
        // targetId.
        var qb = new QueryBuilder(@"update [$sourceImportTable] set $notMappedColumn = 1
                  where [$isFilteredColumn] is null and [$ambiguityColumn] is null
                  and not exists
                  (select 1 from [$mappedTable] mt where mt.sourceId = [$sourceImportTable].id)
                ");

        qb.AddParameter("$sourceImportTable", sourceImportStorage.ImportTable.TableName);
        qb.AddParameter("$mappedTable", mappedTable.TableName);
        qb.AddParameter("$notMappedColumn", ImportDataTable.IsNotMappedColumn.Name);
        qb.AddParameter("$isFilteredColumn", ImportDataTable.IsFilteredColumn.Name);
        qb.AddParameter("$ambiguityColumn", ImportDataTable.IsAmbiguityColumn.Name);

        string updateQuery = qb.GetParametrizedQuery();
        int updatedRowCount = dbConnection.ExecuteNonQuery(updateQuery);

        qb = new QueryBuilder(@"update [$targetImportTable] set $notMappedColumn = 1
                  where [$isFilteredColumn] is null and [$ambiguityColumn] is null
                  and not exists
                  (select 1 from [$mappedTable] mt where mt.targetId = [$targetImportTable].id)
                ");

        qb.AddParameter("$targetImportTable", targetImportStorage.ImportTable.TableName);
        qb.AddParameter("$mappedTable", mappedTable.TableName);
        qb.AddParameter("$notMappedColumn", ImportDataTable.IsNotMappedColumn.Name);
        qb.AddParameter("$isFilteredColumn", ImportDataTable.IsFilteredColumn.Name);
        qb.AddParameter("$ambiguityColumn", ImportDataTable.IsAmbiguityColumn.Name);

        updateQuery = qb.GetParametrizedQuery();
        updatedRowCount = dbConnection.ExecuteNonQuery(updateQuery);
      }
    }

    private int? FindObjectId(bool forSourceSide, QcObjectIdentifier objectIdentifier, IQcDbConnection dbConnection)
    {
      string importTableName = forSourceSide ? sourceImportStorage.ImportTable.TableName : targetImportStorage.ImportTable.TableName;
      // Matches on the object id column holding the identifier's anchor form and reads back the
      // internal id column. Callers treat a null result as not found.
      var filter = new EqualColumnFilter(ImportDataTable.ObjectIdColumn, objectIdentifier.AsAnchor());
      return dbConnection.SelectScalar<int?>(importTableName, ImportDataTable.IdColumn, filter);
    }
  }
}
