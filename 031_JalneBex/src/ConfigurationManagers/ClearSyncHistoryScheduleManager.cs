/*
 * Stores one schedule per clear-sync-history settings id, reading rows back into
 * ClearSyncHistoryScheduleConfiguration objects and writing them with an update-or-insert keyed on
 * that id. Each public read opens its own connection, selects with column filters and maps every
 * row through CreateScheduleConfiguration; the save maps the other way. The active flag is encoded
 * by whether the state column is null, not by its bit value. Saves and settings deletions raise
 * VersionChanged, which is how this versioning item reports changes.
 */
using System;
using System.Data;
using System.Linq;
using JalneBex.Common;
using JalneBex.QcDbConnection;
using JalneBex.QcProjects.ConfigurationVersioning;
using static JalneBex.QcProjects.DbManagers;
using JalneBex.QcProjects.Tables;
using JalneBex.Scheduling;

namespace JalneBex.ConfigurationManagers
{
	class ClearSyncHistoryScheduleManager : IClearSyncHistoryScheduleManager, IVersioningItem
	{
		/// <summary>
		/// Static, and built from the settings manager's static settings table so that its foreign
		/// key can name that table and its id column.
		/// </summary>
		static readonly ClearSyncHistoryScheduleTable scheduleTable = new ClearSyncHistoryScheduleTable(ClearSyncHistorySettingsManager.settingsTable);
		readonly IQcDbConnectionProvider connectionProvider;

		public ClearSyncHistoryScheduleManager(IQcDbConnectionProvider connectionProvider)
		{
			this.connectionProvider = connectionProvider;
		}

		/// <summary>
		/// Returns null when no row matches, through FirstOrDefault; settingsId is the primary key,
		/// so at most one row can match.
		/// </summary>
		public ClearSyncHistoryScheduleConfiguration GetClearSyncHistorySchedule(Guid clearSyncHistorySettingsId)
		{
			using (var dbConnection = connectionProvider.CreateDbConnection())
				return (from record in dbConnection.Select(scheduleTable.TableName, new EqualColumnFilter(ClearSyncHistoryScheduleTable.SettingsIdColumn, clearSyncHistorySettingsId))
				        select CreateScheduleConfiguration(record)).FirstOrDefault();
		}

		public void SaveClearSyncHistorySchedule(ClearSyncHistoryScheduleConfiguration scheduleConfig)
		{
			var scheduleRecord = new TableRecord(scheduleTable.Columns);
			scheduleRecord.SetColumnValue(ClearSyncHistoryScheduleTable.SettingsIdColumn, scheduleConfig.ClearSyncHistorySettingsId);
			scheduleRecord.SetColumnValue(ClearSyncHistoryScheduleTable.ScheduleConfigColumn, TimetableSerializer.GetXmlRepresentation(scheduleConfig.Settings.Timetable));
			// Only true is ever written; when the schedule is inactive the state column is left
			// unset in the record.
			if (scheduleConfig.Settings.IsActive)
				scheduleRecord.SetColumnValue(ClearSyncHistoryScheduleTable.ScheduleStateColumn, true);
			scheduleRecord.SetColumnValue(ClearSyncHistoryScheduleTable.RunOnServiceColumn, scheduleConfig.Settings.ServiceIdToRun);

			using (var dbConnection = connectionProvider.CreateDbConnection())
				dbConnection.UpdateOrInsertTableRecord(scheduleTable.TableName, scheduleRecord, ClearSyncHistoryScheduleTable.SettingsIdColumn);
			// Raised after the connection is disposed; an exception from the write propagates
			// before this line, so no event fires.
			RaiseVersionChanged();
		}

		public ClearSyncHistoryScheduleConfiguration[] GetAllClearSyncHistorySchedules()
		{
			// No column filters are passed, so every schedule row is selected.
			return GetClearSyncHistorySchedules(Common.EmptyArray<ColumnFilter>.Instance);
		}

		public ClearSyncHistoryScheduleConfiguration[] GetActivClearSyncHistorySchedules(Guid forServiceId)
		{
			// Both filters are passed together: active here means a non-null state column,
			// matching the test in CreateScheduleConfiguration, and the run-on-service column must
			// equal forServiceId.
			var filter = new ColumnFilter[]
			             	{
			             		new IsNotNullColumnFilter(ClearSyncHistoryScheduleTable.ScheduleStateColumn),
			             		new EqualColumnFilter(ClearSyncHistoryScheduleTable.RunOnServiceColumn, forServiceId)
			             	};
			return GetClearSyncHistorySchedules(filter);
		}

		/// <summary>
		/// ToArray enumerates the query inside the using block, so every row is read before the
		/// connection is disposed.
		/// </summary>
		private ClearSyncHistoryScheduleConfiguration[] GetClearSyncHistorySchedules(ColumnFilter[] filter)
		{
			using (var dbConnection = connectionProvider.CreateDbConnection())
				return (from record in dbConnection.Select(scheduleTable.TableName, filter)
				        select CreateScheduleConfiguration(record)).ToArray();
		}

		private static ClearSyncHistoryScheduleConfiguration CreateScheduleConfiguration(IDataRecord record)
		{
			// The casts throw if settingsId or runOnService is DBNull; the schema declares the
			// first as the primary key and the second as not null.
			var clearSyncHistorySettingsId = (Guid) record[ClearSyncHistoryScheduleTable.SettingsIdColumn.Name];
			var settings = new ScheduleSettings();
			// Any non-null value counts as active, including a stored false bit; null means
			// inactive.
			if (record[ClearSyncHistoryScheduleTable.ScheduleStateColumn.Name] != DBNull.Value )
				settings.IsActive = true;
			settings.ServiceIdToRun = (Guid) record[ClearSyncHistoryScheduleTable.RunOnServiceColumn.Name];
			settings.Timetable = TimetableSerializer.CreateFromXmlString((String) record[ClearSyncHistoryScheduleTable.ScheduleConfigColumn.Name]);

			return new ClearSyncHistoryScheduleConfiguration(clearSyncHistorySettingsId, settings);
		}

		public event Action VersionChanged;

		/// <summary>
		/// Does nothing when no handler is subscribed.
		/// </summary>
		private void RaiseVersionChanged()
		{
			if (VersionChanged != null)
				VersionChanged();
		}

		/// <summary>
		/// Called by the settings manager after it deletes a settings row. The schedule row is
		/// removed by the cascade-delete foreign key, and this method raises VersionChanged so that
		/// listeners see the removal.
		/// </summary>
		internal void OnSettingsDeleted(IQcDbConnection dbConnection, Guid clearSyncHistorySettingsId)
		{
			RaiseVersionChanged();
		}

	}

}
