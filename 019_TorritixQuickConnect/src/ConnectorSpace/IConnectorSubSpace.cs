/*
 * Declares the single-object-type slice of a connection's connector space. It carries its
 * connection Guid, object type and ImportedDataContext, and offers object, reference and count
 * queries scoped to that type, plus loading from an import execution storage.
 */
namespace Torritix.QuickConnect.ConnectorSpace
{
    using System;
    using System.Collections.Generic;
    using Torritix.QuickConnect.ExecutionStorage;
    using Torritix.QuickConnect.ServiceModel.Internal;
    using Torritix.QuickConnect.UnifiedConnectorModel;

    public interface IConnectorSubSpace
    {
        Guid ConnectionId { get; }

        string ObjectType { get; }

        ImportedDataContext Context { get; }

        void LoadDataFromImportStorage(IImportExecutionStorage storage);

        void AddObject(Guid objectAnchor, SystemEntry newObject);

        void UpdateObject(Guid oldObjectAnchor, Guid newObjectAnchor, SystemEntry updatedObject);

        void RemoveObject(Guid objectAnchor);

        SystemEntry GetObject(Guid objectAnchor);
            
        int GetObjectsCount();

        IEnumerable<SystemEntry> GetObjects();

        /// <summary>
        /// topNumber defaults to -1 when omitted, unlike the IConnectorSpace overload, where it
        /// must be given.
        /// </summary>
        IEnumerable<SystemEntry> GetObjects(PropertyFilter[] filters, int topNumber = -1);

        int GetReferencesCount(Guid rootObjectAnchor, string refAttrName);
            
        IEnumerable<SystemEntry> GetReferences(Guid rootObjectAnchor, string refAttrName);

        IEnumerable<SystemEntry> GetReferences(Guid rootObjectAnchor, string refAttrName, PropertyFilter[] filters, int topNumber);

        void AddImportedObjectsStat(int objectsCount);
    }
}
