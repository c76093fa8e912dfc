/*
 * Declares the mapping records of one linked object-type pair: mapping data is saved, looked up by
 * connection plus identifier or anchor, and unmapped singly or all at once.
 */
using System;
using JalneBex.ConnectorModel;

namespace JalneBex.MappingStorage
{
    public interface IMappingSubStorage
    {
        Guid LinkedConnectionsPairId { get; }

        Guid LinkedObjectTypesPairId { get; }

        void SaveMappingData(MappingData data);

        MappingData GetMappingDataFor(Guid connectionId, QcObjectIdentifier objectId);

        MappingData GetMappingDataFor(Guid connectionId, Guid objectAnchor);

        void Unmap(MappingData data);

        void UnmapObject(Guid connectionId, QcObjectIdentifier objectId);

        void UnmapObject(Guid connectionId, Guid objectAnchor);

        void UnmapAll();
    }
}
