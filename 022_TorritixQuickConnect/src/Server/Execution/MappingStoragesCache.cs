/*
 * Caches mapping storages per linked connections pair id. On a miss, GetMappingStorage asks the
 * manager using the pair itself. TryGetMappingStorage instead uses the manager's Try lookup by id
 * and caches only a storage the manager reports as found.
 */
using System;
using Torritix.QuickConnect.MappingStorage;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server.Execution
{
    internal class MappingStoragesCache
    {
        private readonly IMappingStorageManager mappingStorageManager;
        private readonly ThreadSafeCache<Guid, IMappingStorage> cache = new ThreadSafeCache<Guid, IMappingStorage>();

        public MappingStoragesCache(IMappingStorageManager mappingStorageManager)
        {
            this.mappingStorageManager = mappingStorageManager;
        }

        public IMappingStorage GetMappingStorage(LinkedConnectionsPair linkedConnectionsPair)
        {
            IMappingStorage mappingStorage = null;
            if (!this.cache.CacheDictionary.TryGetValue(linkedConnectionsPair.Id, out mappingStorage))
            {
                mappingStorage = this.cache.AddItem(linkedConnectionsPair.Id, () => this.mappingStorageManager.GetMappingStorage(linkedConnectionsPair, true));
            }
            return mappingStorage;
        }

        public IMappingStorage TryGetMappingStorage(Guid linkedConnectionsPairId)
        {
            IMappingStorage mappingStorage = null;
            if (!this.cache.CacheDictionary.TryGetValue(linkedConnectionsPairId, out mappingStorage))
            {
                // On a false result nothing is cached, so a later call asks the manager again. The
                // caller receives whatever the out value holds.
                if (this.mappingStorageManager.TryGetMappingStorage(linkedConnectionsPairId, out mappingStorage))
                {
                    // If another thread cached a storage for this id in the meantime, AddItem
                    // returns that one and the storage just fetched is dropped.
                    mappingStorage = this.cache.AddItem(linkedConnectionsPairId, () => mappingStorage);
                }
            }
            return mappingStorage;
        }
    }
}
