namespace JalneBex.ConnectorSpace
{
    using System;
    using System.Collections.Generic;
    using ConnectorModel;
    using ExecutionStorage;
    using ServiceModel;

    /// <summary>
    /// Objects of one type for one connection; it either works in memory or is backed by an import
    /// storage.
    /// </summary>
    public interface IConnectorSubSpace
    {
        /// <summary>
        /// ID of the connection that uses current connector space.
        /// </summary>
        Guid ConnectionId { get; }

        /// <summary>
        /// Type of the objects stored in the current connector subspace.
        /// </summary>
        string ObjectType { get; }

        /// <summary>
        /// Import context. Not null when all objects are memory-based.
        /// If the context is not null all operations with the connector subspace
        /// are memory-based also.
        /// </summary>
        ImportContext Context { get; }

        /// <summary>
        /// Initializes connector subspace with the data from
        /// import storage. After the invocation of this method connector subspace will
        /// have operation mode defined by storage state.
        /// </summary>
        /// <param name="storage">Import execution storage used as the source of data.</param>
        void LoadDataFromImportStorage(IImportExecutionStorage storage);

        /// <summary>
        /// When Context is not null, this and every other operation here work in memory only.
        /// </summary>
        void AddObject(SystemEntry newObject);

        /// <summary>
        /// Both update overloads replace the stored entry; the identifier and the anchor are two
        /// keys for one object.
        /// </summary>
        void UpdateObject(QcObjectIdentifier objectId, SystemEntry updatedObject);

        void UpdateObject(Guid objectAnchor, SystemEntry updatedObject);

        void RemoveObject(QcObjectIdentifier objectId);

        void RemoveObject(Guid objectAnchor);

        SystemEntry GetObject(QcObjectIdentifier objectId);

        SystemEntry GetObject(Guid objectAnchor);

        /// <summary>
        /// Counts every object of this subspace's type.
        /// </summary>
        int GetObjectsCount();

        IEnumerable<SystemEntry> GetObjects();

        /// <summary>
        /// A topNumber of -1, the default, is the value to use when the result count is not capped.
        /// </summary>
        IEnumerable<SystemEntry> GetObjects(PropertyFilter[] filters, int topNumber = -1);

        /// <summary>
        /// Counts what GetReferences would return for the same root entry and attribute.
        /// </summary>
        int GetReferencesCount(
            QcObjectIdentifier rootEntryId, string refAttrName);

        /// <summary>
        /// Gets references for the entry.
        /// </summary>
        /// <param name="rootEntryId">Attribute value that is unique in the space (ID, CN, etc)</param>
        /// <param name="refAttrName">QC attribute name that defines the attribute that will be send to the target to apply reference</param>
        /// <returns>Enumerator of references - system entries</returns>
        IEnumerable<SystemEntry> GetReferences(
            QcObjectIdentifier rootEntryId, string refAttrName);

        /// <summary>
        /// Gets references for the entry.
        /// </summary>
        /// <param name="rootEntryId">Attribute value that is unique in the space (ID, CN, etc)</param>
        /// <param name="refAttrName">QC attribute name that defines the attribute that will be send to the target to apply reference</param>
        /// <returns>Enumerator of references - system entries</returns>
        IEnumerable<SystemEntry> GetReferences(
            QcObjectIdentifier rootEntryId, string refAttrName,
            PropertyFilter[] filters, int topNumber);
    }
}
