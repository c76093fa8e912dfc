/*
 * Describes the schedule table: one row per settings id, holding the timetable XML, a nullable bit
 * whose presence marks the schedule active, and the id of the service to run on. The foreign key
 * declares that deleting a settings row cascades to its schedule row.
 */
using System.Data;
using Torritix.QuickConnect.QcProjects.Tables;

namespace Torritix.QuickConnect.ConfigurationManagers
{
	class ClearSyncHistoryScheduleTable : StorageTable
	{
		public static readonly TableColumn SettingsIdColumn = new TableColumn("settingsId", "uniqueidentifier primary key", SqlDbType.UniqueIdentifier);
		public static readonly TableColumn ScheduleConfigColumn = new TableColumn("scheduleConfig", "xml not null", SqlDbType.Xml);
		public static readonly TableColumn ScheduleStateColumn = new TableColumn("scheduleState", "bit", SqlDbType.Bit);
		public static readonly TableColumn RunOnServiceColumn = new TableColumn("runOnService", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);

		public ClearSyncHistoryScheduleTable(ClearSyncHistorySettingsTable settingsTable)
			: base("clearSyncHistoryScheduleConfigurations")
		{
			Columns.AddColumn(SettingsIdColumn);
			Columns.AddColumn(ScheduleConfigColumn);
			Columns.AddColumn(ScheduleStateColumn);
			Columns.AddColumn(RunOnServiceColumn);
			ForeignKeys.Add(new TableForeignKey(SettingsIdColumn, settingsTable.TableName, ClearSyncHistorySettingsTable.IdColumn, OnDeleteActions.CascadeDelete));
		}
	}
}
