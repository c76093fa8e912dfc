using System;
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.MappingStorage
{
    /// <summary>
    /// Defines manager for mapping storages
    /// </summary>
    public interface IMappingStorageManager
    {
        /// <summary>
        /// Gets mapping storage for connections
        /// </summary>
        /// <param name="linkedConnectionsPair"> Linked connections pair configuration for what to get storage for</param>
        /// <param name="createIfNotExists">Create or not if mapping storage doesn't exist</param>
        /// <returns></returns>
        IMappingStorage GetMappingStorage(LinkedConnectionsPair linkedConnectionsPair, bool createIfNotExists);

        /// <summary>
        /// Gets sub-storage for object types
        /// </summary>
        /// <param name="linkedObjectTypesPair">Object types configuration to</param>
        /// <param name="createIfNotExists">Create or not if mapping storage doesn't exist</param>
        /// <returns></returns>
        IMappingSubStorage GetMappingSubStorage(LinkedObjectTypesPair linkedObjectTypesPair, bool createIfNotExists);

        /// <summary>
        /// Tries to get mapping storage for connections
        /// </summary>
        /// <param name="linkedConnectionsPairId"></param>
        /// <param name="storage"></param>
        /// <returns></returns>
        bool TryGetMappingStorage(Guid linkedConnectionsPairId, out IMappingStorage storage);
        
        /// <summary>
        /// Tries to get sub-storage for object types
        /// </summary>
        /// <param name="linkedConnectionsPairId"></param>
        /// <param name="linkedObjectTypesPairId"></param>
        /// <param name="subStorage"></param>
        /// <returns></returns>
        bool TryGetMappingSubStorage(Guid linkedConnectionsPairId, Guid linkedObjectTypesPairId, out IMappingSubStorage subStorage);

        /// <summary>
        /// Tries to get shared mapping sub storage
        /// </summary>
        /// <param name="sharedMappingRule"></param>
        /// <param name="subStorage"></param>
        /// <returns></returns>
        bool TryGetSharedMappingSubStorage(SharedMappingSettings sharedMappingRule,
            out ISharedMappingSubStorage subStorage);
        
        /// <summary>
        /// Enumerables all exisitng mapping storages
        /// </summary>
        /// <returns></returns>
        IEnumerable<IMappingStorage> EnumerateExistingMappingStorages();

        /// <summary>
        /// Removes mapping storage for specified connections
        /// </summary>
        /// <param name="linkedConnectionsPairId"></param>
        void RemoveMappingStorage(Guid linkedConnectionsPairId);
    }
}
