using System;
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.MappingStorage
{
    /// <summary>
    /// Defines storage to keep mapping data for linked connections
    /// </summary>
    public interface IMappingStorage
    {
        /// <summary>
        /// Linked connection pair Id for what this storage is
        /// </summary>
        Guid LinkedConnectionsPairId { get; }

        /// <summary>
        /// Gets sub-storage
        /// </summary>
        /// <param name="linkedObjectTypesPairId">Object types pair Id for what sub-storage to get</param>
        /// <returns></returns>
        IMappingSubStorage GetSubStorage(Guid linkedObjectTypesPairId);
        
        /// <summary>
        /// Gets sub-storage for shared mapping
        /// </summary>
        /// <param name="sharedMappingConfig">Sharing snap-in configuration</param>
        /// <returns></returns>
        ISharedMappingSubStorage GetSharedMappingSubStorage(SharedMappingSettings sharedMappingConfig);

        /// <summary>
        /// Returns all sub-storages which have non empty mapping data
        /// </summary>
        /// <returns></returns>
        IEnumerable<IMappingSubStorage> GetAllNotEmptySubstorages();

        /// <summary>
        /// Gets all mapping data for specified object
        /// This search data source is all sub-storages for specific mapping storage
        /// </summary>
        /// <param name="connectionId"></param>
        /// <param name="objectAnchor"></param>
        /// <returns>Mapping data for objects per linked connection pair ids</returns>
        IDictionary<Guid, MappingData> GetMappingDataFor(Guid connectionId, Guid objectAnchor);

        /// <summary>
        /// Gets all mapping data for specified object and ignore mapping datafor specified connection pair ids
        /// This search data source is all sub-storages for specific mapping storagethough ignoring specified connection pair ids
        /// </summary>
        /// <param name="connectionId"></param>
        /// <param name="objectAnchor"></param>
        /// <param name="ignoredTypesPairIds"></param>
        /// <returns>Mapping data for objects per linked connection pair ids</returns>
        IDictionary<Guid, MappingData> GetMappingDataFor(Guid connectionId, Guid objectAnchor, ICollection<Guid> ignoredTypesPairIds);
    }
}
