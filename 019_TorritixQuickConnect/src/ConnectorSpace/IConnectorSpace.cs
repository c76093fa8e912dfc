/*
 * Declares a per-connection store of SystemEntry objects keyed by Guid anchors and grouped by
 * object type, with GetSubSpace returning the IConnectorSubSpace for one type. Removal, lookup and
 * reference queries here take an object type that the sub-space versions omit. It also adds
 * password-hash and imported-object statistics operations.
 */
namespace Torritix.QuickConnect.ConnectorSpace
{
    using System;
    using System.Collections.Generic;
    using Torritix.QuickConnect.ServiceModel.Internal;
    using Torritix.QuickConnect.UnifiedConnectorModel;

    public interface IConnectorSpace
    {
        Guid ConnectionId { get; }

        IConnectorSubSpace GetSubSpace(string objectType);

        void AddObject(Guid objectAnchor, SystemEntry newObject);

        /// <summary>
        /// Takes both the old and the new anchor, so an update may re-key the object.
        /// </summary>
        void UpdateObject(Guid oldObjectAnchor, Guid newObjectAnchor, SystemEntry updatedObject);

        void RemoveObject(Guid objectAnchor, string objectType);

        SystemEntry GetObject(Guid objectAnchor, string objectType);

        int GetObjectsCount();

        int GetObjectsCount(string objectType);

        IEnumerable<SystemEntry> GetObjects();

        IEnumerable<SystemEntry> GetObjects(PropertyFilter[] filters, int topNumber);

        IEnumerable<string> GetObjectTypes();

        int GetReferencesCount(Guid rootObjectAnchor, string rootObjectType, string refAttrName);

        IEnumerable<SystemEntry> GetReferences(Guid rootObjectAnchor, string rootObjectType, string refAttrName);

        IEnumerable<SystemEntry> GetReferences(Guid rootObjectAnchor, string rootObjectType, string refAttrName, PropertyFilter[] filters, int topNumber);

        /// <summary>
        /// These overloads read a hash with or without an object type; anchors here are strings
        /// rather than Guids.
        /// </summary>
        Guid GetPwdHash(string objectAnchor);

        Guid GetPwdHash(string objectAnchor, string objectType);

        void SetPwdHash(string objectAnchor, string objectType, Guid pwdHash, DateTime utcTime, bool checkUtcTime);

        ImportedObjectsStats GetImportedObjectsStats(string objectType = null);

        void AddImportedObjectsStat(string objectType, int objectsCount);
    }
}
