/*
 * Presents one object type within a ConnectorSpaceImpl as its own sub space. Every operation
 * forwards to the parent with the fixed object type added, so the parent holds all storage and
 * state and this class keeps only the type and the parent reference. AddObject and UpdateObject
 * check that the entry's type matches before forwarding. The GetObject and UpdateObject overloads
 * that take a QcObjectIdentifier turn it into an anchor GUID first. Internal members let other
 * code in the assembly copy data, take a lock and reach the parent's main table through the sub
 * space.
 */
using System;
using System.Collections.Generic;
using JalneBex.Common;
using JalneBex.ConnectorModel;
using JalneBex.ExecutionStorage;
using JalneBex.QcDbConnection;
using JalneBex.QcProjects.Tables;
using JalneBex.ServiceModel;

namespace JalneBex.ConnectorSpace
{
    internal class ConnectorSubSpace : IConnectorSubSpace 
    {
        private readonly string objectType;
        private readonly ConnectorSpaceImpl parent;

        public ConnectorSubSpace(string objectType, ConnectorSpaceImpl parent)
        {
            this.objectType = objectType;
            this.parent = parent;
        }

        public Guid ConnectionId { get { return parent.ConnectionId; } }
        public string ObjectType { get { return objectType; } }

        /// <summary>
        /// Nothing is cached here, so each read calls the parent again; callers that need one
        /// stable value should keep the returned object.
        /// </summary>
        public ImportContext Context { get { return parent.GetContext(objectType); } }

        public void LoadDataFromImportStorage(IImportExecutionStorage storage)
        {
            parent.LoadDataFromImportStorage(objectType, storage);
        }

        public void AddObject(SystemEntry newObject)
        {
            // The comparison ignores case, so an entry typed "User" is accepted by a sub space for
            // "user". A mismatch throws before the parent is touched, and the message names both
            // types.
            if (!string.Equals(newObject.ObjectType, objectType, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException(string.Format("Wrong object type. Connector sub space object type: {0}. Object type: {1}.", objectType, newObject.ObjectType));
            }

            parent.AddObject(newObject);
        }

        public void UpdateObject(QcObjectIdentifier objectId, SystemEntry updatedObject)
        {
            UpdateObject(objectId.AsAnchor(), updatedObject);
        }

        /// <summary>
        /// This is the same case-insensitive type check as in AddObject. The anchor itself is not
        /// checked against the type here.
        /// </summary>
        public void UpdateObject(Guid objectAnchor, SystemEntry updatedObject)
        {
            if (!string.Equals(updatedObject.ObjectType, objectType, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException(string.Format("Wrong object type. Connector sub space object type: {0}. Object type: {1}.", objectType, updatedObject.ObjectType));
            }

            parent.UpdateObject(objectAnchor, updatedObject);
        }

        public void RemoveObject(QcObjectIdentifier objectId)
        {
            // There is no entry type to check here; the sub space's type goes to the parent along
            // with the identifier.
            parent.RemoveObject(objectId, objectType);
        }

        public void RemoveObject(Guid objectAnchor)
        {
            parent.RemoveObject(objectAnchor, objectType);
        }

        public SystemEntry GetObject(QcObjectIdentifier objectId)
        {
            return GetObject(objectId.AsAnchor());
        }

        public SystemEntry GetObject(Guid objectAnchor)
        {
            return parent.GetObject(objectAnchor, objectType);
        }

        public int GetObjectsCount()
        {
            return parent.GetObjectsCount(objectType);
        }

        public IEnumerable<SystemEntry> GetObjects()
        {
            // This passes an empty filter array and -1, the same values the filtered overload uses
            // when no filters or limit are given.
            return parent.GetObjects(objectType, EmptyArray<PropertyFilter>.Instance, -1);
        }

        public IEnumerable<SystemEntry> GetObjects(PropertyFilter[] filters, int topNumber = -1)
        {
            return parent.GetObjects(objectType, filters, topNumber);
        }

        public int GetReferencesCount(QcObjectIdentifier rootEntryId, string refAttrName)
        {
            // The object type is passed between the root id and the attribute name. Together they
            // match the three columns of the references table index: root id, root type and
            // attribute name.
            var result = parent.GetReferencesCount(rootEntryId, objectType, refAttrName);
            return result;
        }

        public IEnumerable<SystemEntry> GetReferences(QcObjectIdentifier rootEntryId, string refAttrName)
        {
            return parent.GetReferences(rootEntryId, objectType, refAttrName);
        }

        public IEnumerable<SystemEntry> GetReferences(QcObjectIdentifier rootEntryId, string refAttrName, PropertyFilter[] filters, int topNumber)
        {
            return parent.GetReferences(rootEntryId, objectType, refAttrName, filters, topNumber);
        }

        /// <summary>
        /// Copying uses a connection supplied by the caller and returns the ImportContext the
        /// parent reports. The read lock request carries no object type, so it is taken on the
        /// parent as a whole.
        /// </summary>
        internal ImportContext CopyDataToStorage(ImportExecutionStorage targetStorage, IQcDbConnection dbConnection)
        {
            return parent.CopyDataToStorage(objectType, targetStorage, dbConnection);
        }

        internal IQcDbLock SetReadLock(IQcDbConnection dbConnection)
        {
            return parent.SetReadLock(dbConnection);
        }

        internal ConnectorSpaceTable MainTable { get { return parent.MainTable; } }
    }
}
