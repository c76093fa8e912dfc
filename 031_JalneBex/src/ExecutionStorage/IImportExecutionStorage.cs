using System;
using System.Collections.Generic;
using JalneBex.ConnectorSpace;
using JalneBex.ConnectorModel;
using JalneBex.ServiceModel;

namespace JalneBex.ExecutionStorage
{
    /// <summary>
    /// Stores information about objects imported from the connection for workflow step execution session/
    /// </summary>
    public interface IImportExecutionStorage
    {
        /// <summary>
        /// ID of the connection that uses current execution storage.
        /// </summary>
        Guid ConnectionId { get; }

        /// <summary>
        /// Type of the objects stored in the current execution storage.
        /// </summary>
        string ObjectType { get; }

        /// <summary>
        /// If connection working in memory-based mode returns connector subspace.
        /// </summary>
        ImportContext ContextForImport { get; }

        /// <summary>
        /// Returns the object to work with this import execution storage.
        /// </summary>
        /// <returns>Import execution storage importer.</returns>
        IImporter CreateFullModeImporter();

        /// <summary>
        /// Returns the object to work with this import execution storage.
        /// </summary>
        /// <returns>Import execution storage importer.</returns>
        IImporter CreateDeltaModeImporter();

        /// <summary>
        /// Stores the entries that rootEntry refers to through refAttrName, so the GetReferences
        /// calls can return them later.
        /// </summary>
        void ImportReferences(SystemEntry rootEntry, string refAttrName, IEnumerable<SystemEntry> references);

        /// <summary>
        /// Writes information from another storage to the current storage.
        /// </summary>
        /// <param name="sourceStorage">Source storage to copy from.</param>
        void CopyFromStorage(IImportExecutionStorage sourceStorage);

        /// <summary>
        /// Checks if anchors are unique. Throws exception otherwise.
        /// </summary>
        void CheckAnchorUniquiness();

        /// <summary>
        /// Copies data from the connector subspace to the storage.
        /// All the memory-based subspace data gets erased in memory after
        /// copying the data.
        /// </summary>
        /// <param name="sourceSubSpace">Source connector subspace to read data from.</param>
        /// <returns>ImportContext object to be sent to connector client.</returns>
        ImportContext CopyDataFromConnectorSubSpace(IConnectorSubSpace sourceSubSpace);

        /// <summary>
        /// Stores the cookie the connector returned so a later delta import can go on from it.
        /// </summary>
        void SaveImportCookie(string importCookie);

        /// <summary>
        /// Gets count of all objects imported from all connections.
        /// </summary>
        int GetAllObjectsCount();

        /// <summary>
        /// The "All" methods cover all connections; "Imported" ones cover this storage's own
        /// import.
        /// </summary>
        int GetAllNotFilteredObjectsCount();
        /// <summary>
        /// NotFiltered and Filtered objects split the all-objects set by the import filter.
        /// </summary>
        int GetAllFilteredObjectsCount();

        /// <summary>
        /// Counts only objects from this import, unlike GetAllObjectsCount.
        /// </summary>
        int GetImportedObjectsCount();
        /// <summary>
        /// The same filtered split, applied only to this storage's import.
        /// </summary>
        int GetImportedNotFilteredObjectsCount();
        int GetImportedFilteredObjectsCount();

        /// <summary>
        /// Gets objects imported from all connections.
        /// </summary>
        IEnumerable<SystemEntry> GetAllObjects();
        /// <summary>
        /// Each Get method pairs with the count of the same name and should return that many
        /// entries.
        /// </summary>
        IEnumerable<SystemEntry> GetAllNotFilteredObjects();
        IEnumerable<SystemEntry> GetAllFilteredObjects();

        /// <summary>
        /// Entries from this import only, as counted by GetImportedObjectsCount.
        /// </summary>
        IEnumerable<SystemEntry> GetImportedObjects();
        IEnumerable<SystemEntry> GetImportedNotFilteredObjects();
        IEnumerable<SystemEntry> GetImportedFilteredObjects();

        /// <summary>
        /// These overloads add property filters and a cap of topNumber results on the sets above.
        /// </summary>
        IEnumerable<SystemEntry> GetAllObjects(PropertyFilter[] filters, int topNumber);
        IEnumerable<SystemEntry> GetAllNotFilteredObjects(PropertyFilter[] filters, int topNumber);
        IEnumerable<SystemEntry> GetAllFilteredObjects(PropertyFilter[] filters, int topNumber);

        /// <summary>
        /// Same filters and cap, applied to the imported-only sets.
        /// </summary>
        IEnumerable<SystemEntry> GetImportedObjects(PropertyFilter[] filters, int topNumber);
        IEnumerable<SystemEntry> GetImportedNotFilteredObjects(PropertyFilter[] filters, int topNumber);
        IEnumerable<SystemEntry> GetImportedFilteredObjects(PropertyFilter[] filters, int topNumber);

        /// <summary>
        /// Gets count of references for the entry.
        /// </summary>
        /// <param name="rootEntryId">Attribute value that is unique in the space (ID, CN, etc)</param>
        /// <param name="refAttrName">QC attribute name that defines the attribute that will be send to the target to apply reference</param>
        /// <returns>References count</returns>
        int GetReferencesCount(QcObjectIdentifier rootEntryId, string refAttrName);

        /// <summary>
        /// Gets references for the entry.
        /// </summary>
        /// <param name="rootEntryId">Attribute value that is unique in the space (ID, CN, etc)</param>
        /// <param name="refAttrName">QC attribute name that defines the attribute that will be send to the target to apply reference</param>
        /// <returns>Enumerator of references - system entries</returns>
        IEnumerable<SystemEntry> GetReferences(QcObjectIdentifier rootEntryId, string refAttrName);

        /// <summary>
        /// Gets references for the entry.
        /// </summary>
        /// <param name="rootEntryId">Attribute value that is unique in the space (ID, CN, etc)</param>
        /// <param name="refAttrName">QC attribute name that defines the attribute that will be send to the target to apply reference</param>
        /// <returns>Enumerator of references - system entries</returns>
        IEnumerable<SystemEntry> GetReferences(QcObjectIdentifier rootEntryId, string refAttrName, PropertyFilter[] filters, int topNumber);

        /// <summary>
        /// Looks up an object by its identifier; the overload below looks it up by anchor.
        /// </summary>
        SystemEntry GetObject(QcObjectIdentifier objectId);

        /// <summary>
        /// The anchor is the Guid key that CheckAnchorUniquiness requires to be unique.
        /// </summary>
        SystemEntry GetObject(Guid objectAnchor);

        /// <summary>
        /// Returns all reference attributes for provided object.
        /// </summary>
        /// <param name="objectId">Object identifer.</param>
        QcAttributeNameCollection GetLoadedReferenceAttributes(QcObjectIdentifier objectId);

        /// <summary>
        /// Returns all reference attributes for provided object.
        /// </summary>
        /// <param name="objectAnchor">Object identifer.</param>
        QcAttributeNameCollection GetLoadedReferenceAttributes(Guid objectAnchor);
    }

    /// <summary>
    /// Writes a batch of entries; full or delta mode is fixed by the method that created it.
    /// </summary>
    public interface IImporter
    {
        /// <summary>
        /// Entries are given as an enumerable so large imports need not be held in a single list.
        /// </summary>
        void ImportEntries(IEnumerable<ImportEntry> entries);
    }
}
