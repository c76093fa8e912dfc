/*
 * Schema of the linked-connections-pairs table: a GUID primary key and each pair's configuration
 * stored as non-null XML. The columns are static so that filters and records can use them without
 * an instance.
 */
using JalneBex.QcProjects.Tables;

namespace JalneBex.ConfigurationManagers
{
	class LinkedConnectionsPairsTable : StorageTable
	{
		public static readonly TableColumn IdColumn = new TableColumn("id", "uniqueidentifier primary key", System.Data.SqlDbType.UniqueIdentifier);
		public static readonly TableColumn LinkedConnectionsPairConfigColumn = new TableColumn("linkedConnectionsPairConfig", "xml not null", System.Data.SqlDbType.Xml);

		public LinkedConnectionsPairsTable() : base("linkedConnectionsPairs")
		{
			Columns.AddColumn(IdColumn);
			Columns.AddColumn(LinkedConnectionsPairConfigColumn);
		}
	}
}
