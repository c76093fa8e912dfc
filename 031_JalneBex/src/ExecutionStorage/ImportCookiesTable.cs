/*
 * Defines the import cookies storage table, which holds one text cookie per connection GUID. Its
 * name comes from either a mapping run id or a workflow run and step run pair, plus the shared
 * suffix.
 */
using System.Data;
using JalneBex.QcProjects.Tables;

namespace JalneBex.ExecutionStorage
{
	internal class ImportCookiesTable : StorageTable
	{
		public static readonly TableColumn ConnectionIdColumn = new TableColumn("connectionId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
		public static readonly TableColumn ImportCookieColumn = new TableColumn("importCookie", "ntext", SqlDbType.NText);
		private const string tableSuffix = "importCookies";

		public ImportCookiesTable(long mappingRunId)
			: this(TableUtils.GetTableName(mappingRunId, tableSuffix))
		{
		}

		public ImportCookiesTable(long workflowRunId, long stepRunId)
			: this(TableUtils.GetTableName(workflowRunId, stepRunId, tableSuffix))
		{
		}

		/// <summary>
		/// Both public constructors lead here, so the two columns are registered the same way
		/// whichever naming scheme built the table name.
		/// </summary>
		private ImportCookiesTable(string tableName)
			: base(tableName)
		{
			Columns.AddColumn(ConnectionIdColumn);
			Columns.AddColumn(ImportCookieColumn);
		}
	}
}
