/*
 * Enforces retention for mapping execution storages. Storages are grouped by the id of their
 * linked types pair configuration, and each group is walked from highest to lowest run id. A
 * storage with no history entry is removed. Finished runs beyond the newest keepCount are removed.
 * Runs that are not finished are kept and do not use up the quota.
 */
#region using ...

using System.Linq;

using Managers = Torritix.QuickConnect.Server.Managers;

using Torritix.QuickConnect.Common.Tools;
using DbManagers = Torritix.QuickConnect.QcProjects.DbManagers;
using static Torritix.QuickConnect.QcProjects.DbManagers;
using Torritix.QuickConnect.ServiceModel.Internal;

using NLog;

#endregion

namespace Torritix.QuickConnect.Server.StorageCollector
{
    internal class MappingExecutionStorageCollectorItem : CollectorItem
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public override void Execute()
        {
            log.Debug("{");
            try
            {
                // Read on every pass, so a changed setting applies at the next pass.
                var keepCount = Managers.RegistrySettingsManager.ReadKeepFinishedExecutionStorageCount();

                // The list is materialized before the loop, so removing storages inside the loop
                // does not touch the sequence being enumerated.
                var storages = ExecutionStorageManager.EnumerateAllMappingExecutionStorages().ToArray();
                var groupsByMapping = storages.GroupBy(s => s.RunConfiguration.LinkedTypesPairConfiguration.Id);

                foreach (var groupsByMapping1 in groupsByMapping)
                {
                    // Each group gets a fresh quota. With keepCount 2 and finished run ids 9, 7, 5
                    // and 3, runs 9 and 7 are kept and 5 and 3 are removed. If run 7 were
                    // unfinished, 9, 7 and 5 would stay and only 3 would go.
                    int rest = keepCount;

                    // The highest run id counts as the newest, so the quota keeps the highest ids.
                    var storagesByMapping = groupsByMapping1.OrderByDescending(s => s.RunId);
                    foreach (var mappingStorage in storagesByMapping)
                    {
                        var mappingHistoryRun = Managers.SyncHistoryManager.GetMappingRun(mappingStorage.RunId);
                        if (mappingHistoryRun == null)
                        {
                            log.Debug("Remove mapping storage without history entry");
                            RemoveMappingStorage(mappingStorage);
                        }
                        else if (mappingHistoryRun.IsFinished)
                        {
                            // When keepCount is zero or negative, every finished storage in the
                            // group is removed.
                            if (rest <= 0)
                            {
                                log.Debug("Remove mapping storage by keepCount({0})", keepCount);
                                RemoveMappingStorage(mappingStorage);
                                continue;
                            }
                            else
                            {
                                rest--;
                            }
                        }
                    }
                }
            }
            finally
            {
                log.Debug("}");
            }
        }

        private void RemoveMappingStorage(Torritix.QuickConnect.ExecutionStorage.IMappingExecutionStorage mappingStorage)
        {
            log.Debug("{");
            try
            {
                log.Debug("Remove Mapping storage RunId={0}", mappingStorage.RunId);
                ExecutionStorageManager.RemoveMappingExecutionStorage(mappingStorage.RunId);
            }
            finally
            {
                log.Debug("}");
            }
        }
    } // class MappingExecutionStorageCollectorItem : CollectorItem
} // namespace Torritix.QuickConnect.Server.StorageCollector
