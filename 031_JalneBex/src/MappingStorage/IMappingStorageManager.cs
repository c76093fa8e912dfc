/*
 * Declares access to mapping storages, one per linked connections pair, and to their sub-storages
 * per linked object types pair.
 */
using System;
using System.Collections.Generic;
using JalneBex.Common.Configuration;

namespace JalneBex.MappingStorage
{
    /// <summary>
    /// Contains information about mapping of business objects.
    /// </summary>
    public interface IMappingStorageManager
    {
        IMappingStorage GetMappingStorage(LinkedConnectionsPair linkedConnectionsPair, bool createIfNotExists);

        IMappingSubStorage GetMappingSubStorage(LinkedObjectTypesPair linkedObjectTypesPair, bool createIfNotExists);

        /// <summary>
        /// Unlike the Get methods, which take pair objects and a create flag, the Try variants look
        /// up by IDs and report success through their bool result.
        /// </summary>
        bool TryGetMappingStorage(Guid linkedConnectionsPairId, out IMappingStorage storage);

        bool TryGetMappingSubStorage(Guid linkedConnectionsPairId, Guid linkedObjectTypesPairId, out IMappingSubStorage subStorage);
        
        IEnumerable<IMappingStorage> EnumerateExistingMappingStorages();

        void RemoveMappingStorage(Guid linkedConnectionsPairId);
    }
}
