/*
 * Declares the schema of the schedule table: one row per settings id, holding the timetable as
 * XML, a nullable bit used as the active flag, and the id of the service that runs the schedule.
 * The settingsId column is both the primary key and a foreign key to the settings table with
 * cascade delete. Deleting a settings row therefore removes its schedule as well.
 */
using JalneBex.QcProjects.Tables;

namespace JalneBex.ConfigurationManagers
{
	class ClearSyncHistoryScheduleTable : StorageTable
	{
		public static readonly TableColumn SettingsIdColumn = new TableColumn("settingsId", "uniqueidentifier primary key", System.Data.SqlDbType.UniqueIdentifier);
		public static readonly TableColumn ScheduleConfigColumn = new TableColumn("scheduleConfig", "xml not null", System.Data.SqlDbType.Xml);
		/// <summary>
		/// Nullable because the schedule manager stores active as true and inactive as null.
		/// </summary>
		public static readonly TableColumn ScheduleStateColumn = new TableColumn("scheduleState", "bit", System.Data.SqlDbType.Bit);
		public static readonly TableColumn RunOnServiceColumn = new TableColumn("runOnService", "uniqueidentifier not null", System.Data.SqlDbType.UniqueIdentifier);

		public ClearSyncHistoryScheduleTable(ClearSyncHistorySettingsTable settingsTable) : base("clearSyncHistoryScheduleConfigurations")
		{
			Columns.AddColumn(SettingsIdColumn);
			Columns.AddColumn(ScheduleConfigColumn);
			Columns.AddColumn(ScheduleStateColumn);
			Columns.AddColumn(RunOnServiceColumn);

			// Ties each schedule to its settings row, so a schedule can only exist for a stored
			// settings id.
			ForeignKeys.Add(new TableForeignKey(SettingsIdColumn, settingsTable.TableName, ClearSyncHistorySettingsTable.IdColumn, OnDeleteActions.CascadeDelete));
		}
	}
}
