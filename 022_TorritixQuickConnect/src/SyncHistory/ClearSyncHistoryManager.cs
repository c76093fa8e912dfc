using System;
using System.Linq;
using System.Threading;
using NLog;
using Torritix.QuickConnect.ConfigurationManagers;
using Torritix.QuickConnect.QcProjects.QcPasswordService;
using Torritix.QuickConnect.Server.ServiceEnvironments;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.SyncHistory;

namespace Torritix.QuickConnect.Server.SyncHistory
{
    /// <summary>
    /// Clearing of the sync history: the scheduled clearing (its settings and schedule, run by the
    /// scheduler through ClearSyncHistory) and the manual one (its settings, run on request).
    /// Each clearing reports its start, end or failure through SyncHistoryClearEvent.
    /// </summary>
    internal class ClearSyncHistoryManager
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>Id under which the settings of the manual clearing are stored.</summary>
        internal static readonly Guid ManualClearSyncHistorySettingsId = new Guid("6d1d4a53-3c0b-4f7e-9a8e-2b5c1f0e7a11");

        private readonly IClearSyncHistoryScheduleManager scheduleManager;
        private readonly IClearSyncHistorySettingsManager settingsManager;
        private readonly ISyncHistoryManager syncHistoryManager;
        private readonly IPasswordStorageManager passwordStorageManager;

        public event EventHandler<SyncHistoryClearEventArgs> SyncHistoryClearEvent;

        public ClearSyncHistoryManager(IClearSyncHistoryScheduleManager scheduleManager,
            IClearSyncHistorySettingsManager settingsManager, ISyncHistoryManager syncHistoryManager,
            IPasswordStorageManager passwordStorageManager)
        {
            this.scheduleManager = scheduleManager;
            this.settingsManager = settingsManager;
            this.syncHistoryManager = syncHistoryManager;
            this.passwordStorageManager = passwordStorageManager;
        }

        /// <summary>
        /// The scheduled clearing; an inactive one on this service with default settings when none is saved.
        /// </summary>
        public ClearSyncHistoryConfiguration GetScheduleClearSyncHistoryConfig()
        {
            ClearSyncHistoryScheduleConfiguration schedule = scheduleManager.GetAllClearSyncHistorySchedules()
                .FirstOrDefault(s => s.ClearSyncHistorySettingsId != ManualClearSyncHistorySettingsId);
            if (schedule == null)
            {
                var settings = new ScheduleSettings { IsActive = false, ServiceIdToRun = ServiceEnvironment.Instance.ServiceId };
                return new ClearSyncHistoryConfiguration(settings, new ClearSyncHistorySettings(Guid.NewGuid()));
            }
            return new ClearSyncHistoryConfiguration(schedule.Settings,
                settingsManager.GetClearSyncHistorySettings(schedule.ClearSyncHistorySettingsId));
        }

        public void SaveScheduleClearSyncHistoryConfig(ClearSyncHistoryConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }
            settingsManager.SaveClearSyncHistorySettings(configuration.ClearSettings);
            scheduleManager.SaveClearSyncHistorySchedule(
                new ClearSyncHistoryScheduleConfiguration(configuration.ClearSettings.Id, configuration.ScheduleSettings));
        }

        public ClearSyncHistorySettings GetManualClearSyncHistorySettings()
        {
            return settingsManager.GetClearSyncHistorySettings(ManualClearSyncHistorySettingsId)
                   ?? new ClearSyncHistorySettings(ManualClearSyncHistorySettingsId);
        }

        /// <summary>
        /// Saves the manual settings under their own id and, when asked, starts clearing with them
        /// in the background.
        /// </summary>
        public void SaveManualClearSyncHistorySettings(ClearSyncHistorySettings settings, bool startClear)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }
            var manualSettings = new ClearSyncHistorySettings(ManualClearSyncHistorySettingsId)
            {
                Type = settings.Type,
                OlderThanDays = settings.OlderThanDays
            };
            settingsManager.SaveClearSyncHistorySettings(manualSettings);
            if (startClear)
            {
                ThreadPool.QueueUserWorkItem(state => ClearSyncHistory(manualSettings));
            }
        }

        /// <summary>
        /// Runs the clearing that the stored settings with this id describe.
        /// </summary>
        public void ClearSyncHistory(Guid clearSyncHistorySettingsId)
        {
            ClearSyncHistorySettings settings = settingsManager.GetClearSyncHistorySettings(clearSyncHistorySettingsId);
            if (settings == null)
            {
                log.Warn("Clear sync history settings {0} not found", clearSyncHistorySettingsId);
                return;
            }
            ClearSyncHistory(settings);
        }

        private void ClearSyncHistory(ClearSyncHistorySettings settings)
        {
            OnSyncHistoryClear(SyncHistoryClearEventArgs.CreateStartArgs(settings));
            try
            {
                if (settings.Type == ClearSyncHistorySettingsType.AllRecords)
                {
                    syncHistoryManager.ClearHistory();
                }
                else
                {
                    syncHistoryManager.ClearHistory(DateTime.Now.AddDays(-settings.OlderThanDays));
                }
                OnSyncHistoryClear(SyncHistoryClearEventArgs.CreateFinishedArgs(settings));
            }
            catch (Exception ex)
            {
                log.ErrorException("Clearing sync history failed", ex);
                OnSyncHistoryClear(SyncHistoryClearEventArgs.CreateErrorArgs(settings, ex.Message));
            }
        }

        private void OnSyncHistoryClear(SyncHistoryClearEventArgs args)
        {
            var handler = SyncHistoryClearEvent;
            if (handler != null)
            {
                handler(this, args);
            }
        }
    }
}
