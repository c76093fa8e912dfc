/*
 * Describes a per-run storage table in which each row holds a connection id and an ntext import
 * cookie under an auto-increment bigint id. The public constructors only choose how the table is
 * named and hand the name to the private one.
 */
using System.Data;
using Torritix.QuickConnect.QcProjects.Tables;

namespace Torritix.QuickConnect.ExecutionStorage
{
  internal class ImportCookiesTable : StorageTable
  {
    public static readonly TableColumn IdColumn = new TableColumn(
      "id", "bigint identity(1,1) primary key", SqlDbType.BigInt, true);

    public static readonly TableColumn ConnectionIdColumn = new TableColumn(
      "connectionId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);

    public static readonly TableColumn ImportCookieColumn = new TableColumn(
      "importCookie", "ntext", SqlDbType.NText);

    private const string tableSuffix = "importCookies";

    public ImportCookiesTable(long mappingRunId) : this(TableUtils.GetTableName(mappingRunId, tableSuffix))
    {
    }

    public ImportCookiesTable(long workflowRunId, long stepRunId) : this(TableUtils.GetTableName(workflowRunId, stepRunId, tableSuffix))
    {
    }

    /// <summary>
    /// Both naming paths end here, so the table has the same three columns whichever run ids named
    /// it.
    /// </summary>
    private ImportCookiesTable(string tableName) : base(tableName)
    {
      Columns.AddColumn(IdColumn);
      Columns.AddColumn(ConnectionIdColumn);
      Columns.AddColumn(ImportCookieColumn);
    }
  }
}
