/*
 * Describes the mappingStorages registry table: one row for each linked-connections pair, keyed by
 * the pair id as primary key, with both connection ids required. The constructor registers the
 * three columns in that order.
 */
using System.Data;
using JalneBex.QcProjects.Tables;

namespace JalneBex.MappingStorage
{
    internal class MappingStoragesTable : StorageTable
	{
		public static readonly TableColumn LinkedConnectionsPairIdColumn = new TableColumn("linkedConnectionsPairId", "uniqueidentifier primary key", SqlDbType.UniqueIdentifier);
		public static readonly TableColumn Connection1IdColumn = new TableColumn("connection1Id", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
		public static readonly TableColumn Connection2IdColumn = new TableColumn("connection2Id", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);

		public MappingStoragesTable()
			: base("mappingStorages")
		{
			Columns.AddColumn(LinkedConnectionsPairIdColumn);
			Columns.AddColumn(Connection1IdColumn);
			Columns.AddColumn(Connection2IdColumn);
		}
	}
}
