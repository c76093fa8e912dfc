/*
 * Schema of the settings table: a GUID primary key and the settings serialized as non-null XML.
 * ClearSyncHistoryScheduleTable references the id column through a cascade-delete foreign key.
 */
using JalneBex.QcProjects.Tables;

namespace JalneBex.ConfigurationManagers
{
	class ClearSyncHistorySettingsTable : StorageTable
	{
		public static readonly TableColumn IdColumn = new TableColumn("id", "uniqueidentifier primary key", System.Data.SqlDbType.UniqueIdentifier);
		public static readonly TableColumn ClearSyncHistorySettingsConfigColumn = new TableColumn("clearSyncHistorySettingsConfig", "xml not null", System.Data.SqlDbType.Xml);

		public ClearSyncHistorySettingsTable() : base("clearSyncHistorySettings")
		{
			Columns.AddColumn(IdColumn);
			Columns.AddColumn(ClearSyncHistorySettingsConfigColumn);
		}
	}
}
