/*
 * Describes the mapping dictionary table for one workflow step run. Each row pairs a source object
 * with a target object, each stored as a uniqueidentifier id plus an xml body, and records the id
 * of the linked object types pair they belong to. Every column is not null.
 */
using System.Data;
using Torritix.QuickConnect.QcProjects.Tables;

namespace Torritix.QuickConnect.ExecutionStorage
{
  internal class MappingDictionaryTable : StorageTable
  {
    /// <summary>
    /// Identity int key, and the only column here built with the extra true argument.
    /// </summary>
    public static readonly TableColumn IdColumn = new TableColumn(
      "id", "int identity(1,1) primary key", SqlDbType.Int, true);

    public static readonly TableColumn SourceObjectIdColumn = new TableColumn(
      "sourceObjectId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
    public static readonly TableColumn SourceObjectColumn = new TableColumn(
      "sourceObject", "xml not null", SqlDbType.Xml);
    public static readonly TableColumn TargetObjectIdColumn = new TableColumn(
      "targetObjectId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
    public static readonly TableColumn TargetObjectColumn = new TableColumn(
      "targetObject", "xml not null", SqlDbType.Xml);
    public static readonly TableColumn LinkedObjectTypesPairIdColumn = new TableColumn(
      "linkedObjectTypesPairId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);

    public MappingDictionaryTable(long workflowRunId, long stepRunId) : base(TableUtils.GetTableName(workflowRunId, stepRunId, "mappingDictionary"))
    {
      Columns.AddColumn(IdColumn);
      Columns.AddColumn(SourceObjectIdColumn);
      Columns.AddColumn(SourceObjectColumn);
      Columns.AddColumn(TargetObjectIdColumn);
      Columns.AddColumn(TargetObjectColumn);
      Columns.AddColumn(LinkedObjectTypesPairIdColumn);

      // Indexes on both object id columns let rows be found from either side of a pair; the xml
      // columns and the types pair id stay unindexed.
      Indexes.Add(new TableIndex("sourceObjectIdIdx", SourceObjectIdColumn));
      Indexes.Add(new TableIndex("targetObjectIdIdx", TargetObjectIdColumn));
    }
  }
}
