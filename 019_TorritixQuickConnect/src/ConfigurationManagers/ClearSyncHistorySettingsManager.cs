/*
 * Stores clear-sync-history settings as XML, one row per id, and loads them back into objects.
 * Each call opens its own connection. A delete passes that same connection to the schedule manager
 * so that schedule listeners learn of it.
 */
using System;
using System.Data;
using System.Linq;
using System.Xml;
using Torritix.QuickConnect.QcDbConnection;
using Torritix.QuickConnect.QcProjects.Tables;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ConfigurationManagers
{
	public class ClearSyncHistorySettingsManager : IClearSyncHistorySettingsManager
	{
		readonly IQcDbConnectionProvider connectionProvider;
		readonly ClearSyncHistoryScheduleManager scheduleManager;
		/// <summary>
		/// Shared with the schedule manager, whose table builds its foreign key against this
		/// table's name.
		/// </summary>
		internal static readonly ClearSyncHistorySettingsTable settingsTable = new ClearSyncHistorySettingsTable();

		public ClearSyncHistorySettingsManager(IQcDbConnectionProvider connectionProvider, ClearSyncHistoryScheduleManager scheduleManager)
		{
			this.connectionProvider = connectionProvider;
			this.scheduleManager = scheduleManager;
		}

		public ClearSyncHistorySettings GetClearSyncHistorySettings(Guid id)
		{
			using (var connection = connectionProvider.CreateDbConnection())
			{
				// Returns null when no row has the id; FirstOrDefault runs the query before the
				// connection closes.
				return connection
					.Select(settingsTable.TableName, new EqualColumnFilter(ClearSyncHistorySettingsTable.IdColumn, id))
					.Select(CreateSettings)
					.FirstOrDefault();
			}
		}

		public void SaveClearSyncHistorySettings(ClearSyncHistorySettings settings)
		{
			var record = new TableRecord(settingsTable.Columns);
			record.SetColumnValue(ClearSyncHistorySettingsTable.IdColumn, settings.Id);
			record.SetColumnValue(ClearSyncHistorySettingsTable.ClearSyncHistorySettingsConfigColumn, settings.XmlRepresentation);
			
			using (var connection = connectionProvider.CreateDbConnection())
			{
				// Keyed on the id column, so saving an existing id overwrites its XML rather than
				// adding a row.
				connection.UpdateOrInsertTableRecord(settingsTable.TableName, record, ClearSyncHistorySettingsTable.IdColumn);
			}
		}

		public void DeleteClearSyncHistorySettings(Guid id)
		{
			using (var connection = connectionProvider.CreateDbConnection())
			{
				connection.DeleteFrom(settingsTable.TableName, new EqualColumnFilter(ClearSyncHistorySettingsTable.IdColumn, id));
				// Runs after the delete, on the same connection, so the schedule manager can raise
				// its version change.
				scheduleManager.OnSettingsDeleted(connection, id);
			}
		}

		static ClearSyncHistorySettings CreateSettings(IDataRecord record)
		{
			var xmlRepresentation = (string)record[ClearSyncHistorySettingsTable.ClearSyncHistorySettingsConfigColumn.Name];
			// Only the id comes from its own column; the callback below fills the rest of the
			// object by calling ReadXml on the stored XML, and the result of ReadInOuterScope is
			// returned.
			var dummy = new ClearSyncHistorySettings((Guid)record[ClearSyncHistorySettingsTable.IdColumn.Name]);
			return XmlTools.ReadInOuterScope(xmlRepresentation, dummy, delegate(XmlReader r, ClearSyncHistorySettings s)
			{
				s.ReadXml(r);
			});
		}
	}
}
