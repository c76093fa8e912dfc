using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.ServiceModel;

namespace Torritix.QuickConnect.MappingStorage
{
    /// <summary>
    /// Defines storage to keep mapping data for linked object types
    /// </summary>
    public interface IMappingSubStorage : IMergeStorage
    {
        /// <summary>
        /// Linked connection pair that this sub-storage belongs to. Each sub-storage is keyed by a
        /// pair of Guids, this one and LinkedObjectTypesPairId, so the same object types pair Id
        /// seen under a different connection pair refers to separate mapping data.
        /// TryGetMappingSubStorage on the manager takes both Ids for the same reason.
        /// </summary>
        Guid LinkedConnectionsPairId { get; }
        
        /// <summary>
        /// Object types pair Id for what this sub-storage is
        /// </summary>
        Guid LinkedObjectTypesPairId { get; }

        /// <summary>
        /// Saves mapping data to sub-storage
        /// </summary>
        /// <param name="data">Mapping data to save</param>
        void SaveMappingData(MappingData data);

        /// <summary>
        /// Gets mapping data for specified object, method looks through source and target objects and returns those pair of objects has mapping data
        /// </summary>
        /// <param name="connectionId"></param>
        /// <param name="objectAnchor">Object anchor to search mapping data for</param>
        /// <returns>Mapping data for specific object</returns>
        MappingData GetMappingDataFor(Guid connectionId, Guid objectAnchor);

        /// <summary>
        /// Gets all mapping data from sub-storage
        /// </summary>
        /// <returns></returns>
        IEnumerable<MappingData> GetAllMappingData();

        /// <summary>
        /// Removes mapping data from sub-storage
        /// </summary>
        /// <param name="data">Mapping data to remove</param>
        void Unmap(MappingData data);

        /// <summary>
        /// Removes mapping for specific object
        /// </summary>
        /// <param name="connectionId"></param>
        /// <param name="objectAnchor">Object anchor to unmap</param>
        void UnmapObject(Guid connectionId, Guid objectAnchor);

        /// <summary>
        /// Removes all data from sub-storagee A single method to clear Mapping Storage.
        /// </summary>
        void UnmapAll();
    }
}
