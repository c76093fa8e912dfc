/*
 * Loads, saves and deletes clear-sync-history settings, each stored as one row holding an id and
 * an XML configuration. Reads deserialize the XML into a new settings object seeded with the row's
 * id. Saves write the settings' XmlRepresentation with an update-or-insert by id. Deletion removes
 * the row and then notifies the schedule manager on the same connection so that schedule listeners
 * learn of the change.
 */
using System;
using System.Linq;
using System.Xml;
using JalneBex.Common;
using JalneBex.Common.Configuration;
using JalneBex.QcDbConnection;
using JalneBex.QcProjects.Tables;
using JalneBex.Scheduling;

namespace JalneBex.ConfigurationManagers
{
	class ClearSyncHistorySettingsManager : IClearSyncHistorySettingsManager
	{
		/// <summary>
		/// Internal and static because ClearSyncHistoryScheduleTable is built from it to declare
		/// its foreign key.
		/// </summary>
		internal static readonly ClearSyncHistorySettingsTable settingsTable = new ClearSyncHistorySettingsTable();
		readonly IQcDbConnectionProvider connectionProvider;
		/// <summary>
		/// The concrete type is needed to call the internal OnSettingsDeleted; ConfigManagers
		/// supplies it.
		/// </summary>
		readonly ClearSyncHistoryScheduleManager scheduleManager;

		public ClearSyncHistorySettingsManager(IQcDbConnectionProvider connectionProvider, ClearSyncHistoryScheduleManager scheduleManager)
		{
			this.connectionProvider = connectionProvider;
			this.scheduleManager = scheduleManager;
		}

		/// <summary>
		/// Returns null when no row has this id.
		/// </summary>
		public ClearSyncHistorySettings GetClearSyncHistorySettings(Guid id)
		{
			using (var dbConnection = connectionProvider.CreateDbConnection())
				return (from record in dbConnection.Select(settingsTable.TableName, new EqualColumnFilter(ClearSyncHistorySettingsTable.IdColumn, id))
				        select CreateSettings(record)).FirstOrDefault();
		}

		private static ClearSyncHistorySettings CreateSettings(System.Data.IDataRecord record)
		{
			var xmlRepresentation = (string)record[ClearSyncHistorySettingsTable.ClearSyncHistorySettingsConfigColumn.Name];
			var settings = new ClearSyncHistorySettings((Guid)record[ClearSyncHistorySettingsTable.IdColumn.Name]);
			// The settings object is created with the row's id first, and the lambda then fills
			// the rest of it from the stored XML.
			return XmlTools.ReadInOuterScope(xmlRepresentation, settings, (XmlReader r, ClearSyncHistorySettings s) => s.ReadXml(r));

		}

		public void SaveClearSyncHistorySettings(ClearSyncHistorySettings settings)
		{
			var record = new TableRecord(settingsTable.Columns);
			record.SetColumnValue(ClearSyncHistorySettingsTable.IdColumn, settings.Id);
			record.SetColumnValue(ClearSyncHistorySettingsTable.ClearSyncHistorySettingsConfigColumn, settings.XmlRepresentation);

			using (var dbConnection = connectionProvider.CreateDbConnection())
				dbConnection.UpdateOrInsertTableRecord(settingsTable.TableName, record, ClearSyncHistorySettingsTable.IdColumn);
		}

		public void DeleteClearSyncHistorySettings(Guid id)
		{
			using (var dbConnection = connectionProvider.CreateDbConnection())
			{
				// Must run before OnSettingsDeleted, so that the VersionChanged raised there comes
				// after the settings row and its cascaded schedule are gone.
				dbConnection.DeleteFrom(settingsTable.TableName, new EqualColumnFilter(ClearSyncHistorySettingsTable.IdColumn, id));
				scheduleManager.OnSettingsDeleted(dbConnection, id);
			}
		}

	}
}
