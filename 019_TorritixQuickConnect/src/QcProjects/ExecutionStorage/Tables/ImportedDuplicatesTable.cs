/*
 * Describes a table of imported duplicates for one side of a run. Each row holds an object's
 * uniqueidentifier id and its xml system entry under an identity int key, and the object id is
 * indexed. The side flag only selects the suffix, so source and target duplicates get separately
 * named tables.
 */
using System.Data;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.QcProjects.Tables;


namespace Torritix.QuickConnect.QcProjects.ExecutionStorage.Tables
{
  internal class ImportedDuplicatesTable : StorageTable
  {
    public static readonly TableColumn IdColumn = new TableColumn(
      "id", "int identity(1,1) primary key", SqlDbType.Int, true);

    public static readonly TableColumn ObjectIdColumn = new TableColumn(
      "objectId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);

    public static readonly TableColumn SystemEntryColumn = new TableColumn(
      "systemEntry", "xml not null", SqlDbType.Xml);

    private const string sourceTableSuffix = "sourceDuplicates";
    private const string targetTableSuffix = "targetDuplicates";

    /// <summary>
    /// True picks sourceDuplicates and false picks targetDuplicates. This constructor names the
    /// table by the mapping run id alone, while the next one uses the workflow and step run ids.
    /// </summary>
    public ImportedDuplicatesTable(long mappingRunId, bool isSourceSide) : this(TableUtils.GetTableName(mappingRunId, isSourceSide ? sourceTableSuffix : targetTableSuffix))
    {
    }

    public ImportedDuplicatesTable(long workflowRunId, long stepRunId, bool isSourceSide) : this(TableUtils.GetTableName(workflowRunId, stepRunId, isSourceSide ? sourceTableSuffix : targetTableSuffix))
    {
    }

    private ImportedDuplicatesTable(string tableName) : base(tableName)
    {
      Columns.AddColumn(IdColumn);
      Columns.AddColumn(ObjectIdColumn);
      Columns.AddColumn(SystemEntryColumn);

      Indexes.Add(new TableIndex("objectIdIdx", ObjectIdColumn));
    }
  }
}
