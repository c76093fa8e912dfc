/*
 * Declares a per-connection store of imported system entries, split into per-type subspaces
 * obtained from GetSubSpace. Entries are addressed by a QcObjectIdentifier or a Guid anchor.
 * Lookup and removal also need the object type, while add and update take none. Reference queries
 * name a root entry, its type and a reference attribute.
 */
using System;
using System.Collections.Generic;
using JalneBex.ConnectorModel;
using JalneBex.ServiceModel;

namespace JalneBex.ConnectorSpace
{
    public interface IConnectorSpace
    {
        Guid ConnectionId { get; }

        IConnectorSubSpace GetSubSpace(string objectType);

        void AddObject(SystemEntry newObject);

        void UpdateObject(QcObjectIdentifier objectId, SystemEntry updatedObject);

        void UpdateObject(Guid objectAnchor, SystemEntry updatedObject);

        void RemoveObject(QcObjectIdentifier objectId, string objectType);

        void RemoveObject(Guid objectAnchor, string objectType);

        SystemEntry GetObject(QcObjectIdentifier objectId, string objectType);

        SystemEntry GetObject(Guid objectAnchor, string objectType);

        int GetObjectsCount();

        int GetObjectsCount(string objectType);

        IEnumerable<SystemEntry> GetObjects();

        /// <summary>
        /// topNumber caps how many entries come back; the subspace counterpart defaults it to -1.
        /// </summary>
        IEnumerable<SystemEntry> GetObjects(PropertyFilter[] filters, int topNumber);

        int GetReferencesCount(QcObjectIdentifier rootEntryId, string rootObjectType, string refAttrName);

        IEnumerable<SystemEntry> GetReferences(QcObjectIdentifier rootEntryId, string rootObjectType, string refAttrName);

        IEnumerable<SystemEntry> GetReferences(
            QcObjectIdentifier rootEntryId, string rootObjectType,
            string refAttrName, PropertyFilter[] filters, int topNumber);
    }
}
