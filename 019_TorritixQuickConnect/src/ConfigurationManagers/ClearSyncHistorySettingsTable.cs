/*
 * Describes the settings table: a GUID primary key plus a non-null XML column holding the
 * serialized settings, which the schedule table references by id.
 */
using System.Data;
using Torritix.QuickConnect.QcProjects.Tables;

namespace Torritix.QuickConnect.ConfigurationManagers
{
	class ClearSyncHistorySettingsTable : StorageTable
	{
		public static readonly TableColumn IdColumn = new TableColumn("id", "uniqueidentifier primary key", SqlDbType.UniqueIdentifier);
		public static readonly TableColumn ClearSyncHistorySettingsConfigColumn = new TableColumn("clearSyncHistorySettingsConfig", "xml not null", SqlDbType.Xml);

		public ClearSyncHistorySettingsTable()
			: base("clearSyncHistorySettings")
		{
			Columns.AddColumn(IdColumn);
			Columns.AddColumn(ClearSyncHistorySettingsConfigColumn);
		}
	}
}
