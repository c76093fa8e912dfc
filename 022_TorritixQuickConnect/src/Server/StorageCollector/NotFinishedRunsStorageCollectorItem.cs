/*
 * Clears run history entries that were never finished, using a day count from registry settings
 * that is read again on each pass.
 */
#region using ...


using Managers = Torritix.QuickConnect.Server.Managers;

using Torritix.QuickConnect.Common.Tools;
using DbManagers = Torritix.QuickConnect.QcProjects.DbManagers;
using static Torritix.QuickConnect.QcProjects.DbManagers;
using Torritix.QuickConnect.ServiceModel.Internal;

using NLog;

#endregion

namespace Torritix.QuickConnect.Server.StorageCollector
{
    internal class NotFinishedRunsStorageCollectorItem : CollectorItem
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
 
        public override void Execute()
        {
            log.Debug("{");
            try
            {
                // Reading the setting here rather than once means a new value applies from the
                // next collector pass on.
                var days = Managers.RegistrySettingsManager.ReadKeepNotFinishedRunHistoryDays();
                Managers.SyncHistoryManager.ClearOldNotFinishedRuns(days);
            }
            finally
            {
                log.Debug("}");
            }
        }
    } // class NotFinishedRunsStorageCollectorItem : CollectorItem
} // namespace Torritix.QuickConnect.Server.StorageCollector
