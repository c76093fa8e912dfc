/*
 * Schema of the connections table: a GUID primary key and each connection's configuration stored
 * as non-null XML. The columns are static so that queries and filters can refer to them without an
 * instance.
 */
using JalneBex.QcProjects.Tables;

namespace JalneBex.ConfigurationManagers
{
	class ConnectionsTable : StorageTable
	{
		public static readonly TableColumn IdColumn = new TableColumn("id", "uniqueidentifier primary key", System.Data.SqlDbType.UniqueIdentifier);
		public static readonly TableColumn ConnectionConfigColumn = new TableColumn("connectionConfig", "xml not null", System.Data.SqlDbType.Xml);

		public ConnectionsTable() : base("connections")
		{
			Columns.AddColumn(IdColumn);
			Columns.AddColumn(ConnectionConfigColumn);
		}
	}
}
