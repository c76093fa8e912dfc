/*
 * Reads and writes one schedule row per clear-sync-history settings record, keyed by the settings
 * id, and notifies subscribers through VersionChanged after each save or settings deletion. Each
 * public call opens its own connection from the provider and fully reads the results before that
 * connection is disposed. CreateScheduleConfiguration maps each row back to a configuration. It
 * turns the stored XML back into a timetable and reads the active flag from whether the state
 * column holds a value.
 */
using System;
using System.Data;
using System.Linq;
using Torritix.QuickConnect.QcDbConnection;
using Torritix.QuickConnect.QcProjects.ConfigurationVersioning;
using Torritix.QuickConnect.QcProjects.Tables;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ConfigurationManagers
{
	public class ClearSyncHistoryScheduleManager : IClearSyncHistoryScheduleManager, IVersioningItem
	{
		readonly IQcDbConnectionProvider connectionProvider;
		/// <summary>
		/// Built from the settings manager's static table so that its foreign key can name that
		/// table; reading that field first runs the settings manager's static initialisation.
		/// </summary>
		static readonly ClearSyncHistoryScheduleTable scheduleTable = new ClearSyncHistoryScheduleTable(ClearSyncHistorySettingsManager.settingsTable);

		public ClearSyncHistoryScheduleManager(IQcDbConnectionProvider connectionProvider)
		{
			this.connectionProvider = connectionProvider;
		}

		public ClearSyncHistoryScheduleConfiguration GetClearSyncHistorySchedule(Guid clearSyncHistorySettingsId)
		{
			using (var connection = connectionProvider.CreateDbConnection())
			{
				// FirstOrDefault runs the query while the connection is still open, and yields
				// null when no row has this settings id.
				return connection
					.Select(scheduleTable.TableName, new EqualColumnFilter(ClearSyncHistoryScheduleTable.SettingsIdColumn, clearSyncHistorySettingsId))
					.Select(CreateScheduleConfiguration)
					.FirstOrDefault();
			}
		}

		public void SaveClearSyncHistorySchedule(ClearSyncHistoryScheduleConfiguration scheduleConfig)
		{
			var record = new TableRecord(scheduleTable.Columns);
			record.SetColumnValue(ClearSyncHistoryScheduleTable.SettingsIdColumn, scheduleConfig.ClearSyncHistorySettingsId);
			record.SetColumnValue(ClearSyncHistoryScheduleTable.ScheduleConfigColumn, TimetableSerializer.GetXmlRepresentation(scheduleConfig.Settings.Timetable));
			// Active is stored only as a value present in the state column; an inactive schedule
			// leaves the column unset on the record, and reading treats DBNull as inactive.
			if (scheduleConfig.Settings.IsActive) record.SetColumnValue(ClearSyncHistoryScheduleTable.ScheduleStateColumn, true);
			record.SetColumnValue(ClearSyncHistoryScheduleTable.RunOnServiceColumn, scheduleConfig.Settings.ServiceIdToRun);

			using (var connection = connectionProvider.CreateDbConnection())
			{
				// Matching on the settings id means a second save for the same settings replaces
				// the earlier schedule instead of adding a row.
				connection.UpdateOrInsertTableRecord(scheduleTable.TableName, record, ClearSyncHistoryScheduleTable.SettingsIdColumn);
			}

			RaiseVersionChanged();
		}

		public ClearSyncHistoryScheduleConfiguration[] GetAllClearSyncHistorySchedules()
		{
			return GetClearSyncHistorySchedules(EmptyArray<ColumnFilter>.Instance);
		}

		public ClearSyncHistoryScheduleConfiguration[] GetActivClearSyncHistorySchedules(Guid forServiceId)
		{
			// Both filters must hold; a row counts as active when its state column is not null,
			// the same rule CreateScheduleConfiguration uses.
			var filters = new ColumnFilter[]
			{
				new IsNotNullColumnFilter(ClearSyncHistoryScheduleTable.ScheduleStateColumn),
				new EqualColumnFilter(ClearSyncHistoryScheduleTable.RunOnServiceColumn, forServiceId)
			};
			return GetClearSyncHistorySchedules(filters);
		}

		public event Action VersionChanged;

		/// <summary>
		/// The settings manager calls this right after deleting the settings row; the schedule
		/// table declares a cascade delete for its row, so only listeners are notified here.
		/// </summary>
		internal void OnSettingsDeleted(IQcDbConnection dbConnection, Guid clearSyncHistorySettingsId)
		{
			RaiseVersionChanged();
		}

		ClearSyncHistoryScheduleConfiguration[] GetClearSyncHistorySchedules(ColumnFilter[] filter)
		{
			using (var connection = connectionProvider.CreateDbConnection())
			{
				return connection
					.Select(scheduleTable.TableName, filter)
					.Select(CreateScheduleConfiguration)
					.ToArray();
			}
		}

		static ClearSyncHistoryScheduleConfiguration CreateScheduleConfiguration(IDataRecord record)
		{
			var settingsId = (Guid)record[ClearSyncHistoryScheduleTable.SettingsIdColumn.Name];
			var schedule = new ScheduleSettings();
			if (record[ClearSyncHistoryScheduleTable.ScheduleStateColumn.Name] != DBNull.Value) schedule.IsActive = true;
			schedule.ServiceIdToRun = (Guid)record[ClearSyncHistoryScheduleTable.RunOnServiceColumn.Name];
			schedule.Timetable = TimetableSerializer.CreateFromXmlString((string)record[ClearSyncHistoryScheduleTable.ScheduleConfigColumn.Name]);
			return new ClearSyncHistoryScheduleConfiguration(settingsId, schedule);
		}


		void RaiseVersionChanged()
		{
			// Copying the delegate first means a handler that unsubscribes between the check and
			// the call cannot cause a null reference.
			var temp = VersionChanged;
			if (temp != null) temp();
		}
	}
}
