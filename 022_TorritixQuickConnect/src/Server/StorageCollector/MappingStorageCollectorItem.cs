/*
 * Removes mapping data that no longer matches the configuration. A mapping storage whose
 * connections pair no longer exists is removed entirely. For a pair that still exists, each
 * non-empty substorage whose types pair is no longer listed under that pair is unmapped.
 * Substorages that are already empty are left untouched.
 */
#region using ...

using System;
using System.Linq;

using Torritix.QuickConnect.Common.Tools;
using DbManagers = Torritix.QuickConnect.QcProjects.DbManagers;
using static Torritix.QuickConnect.QcProjects.DbManagers;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.MappingStorage;

using NLog;

using ConfigManagers = Torritix.QuickConnect.ConfigurationManagers.ConfigManagers;
using static Torritix.QuickConnect.ConfigurationManagers.ConfigManagers;

#endregion

namespace Torritix.QuickConnect.Server.StorageCollector
{
    internal class MappingStorageCollectorItem : CollectorItem
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();


        public override void Execute()
        {
            log.Debug("{");
            try
            {
                var mappingStorages = DbManagers.MappingStorageManager.EnumerateExistingMappingStorages().ToArray();
                // Indexed by pair id for lookups. ToDictionary throws if two pairs share an id,
                // which ends the whole pass without changing anything.
                var connectionsPairs = LinkedConnectionsPairConfigManager.EnumerateLinkedConnectionsPairs().ToDictionary(lcp => lcp.Id);

                foreach (var mappingStorage in mappingStorages)
                {
                    LinkedConnectionsPair connectionsPair;
                    if (!connectionsPairs.TryGetValue(mappingStorage.LinkedConnectionsPairId, out connectionsPair))
                    {
                        // The storage is removed by the pair id it was enumerated under, and its
                        // substorages are not examined further.
                        DbManagers.MappingStorageManager.RemoveMappingStorage(mappingStorage.LinkedConnectionsPairId);
                        continue;
                    }

                    var mappingSubStorages = mappingStorage.GetAllNotEmptySubstorages().ToArray();
                    foreach (var mappingSubStorage in mappingSubStorages)
                    {
                        // Only type pair membership is checked. A substorage whose types pair is
                        // still configured keeps its mappings.
                        var typesPairExists = connectionsPair.LinkedObjectTypePairs.Contains(
                            mappingSubStorage.LinkedObjectTypesPairId);
                        if (!typesPairExists)
                            mappingSubStorage.UnmapAll();
                    } // foreach (var mappingSubStorage in mappingSubStorages)
                }
            }
            finally
            {
                log.Debug("}");
            }
        }
    } // class MappingStorageCollectorItem : CollectorItem
} // namespace Torritix.QuickConnect.Server.StorageCollector
