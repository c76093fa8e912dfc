using System;
using System.Collections.Generic;
using Torritix.QuickConnect.ConnectorSpace;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ExecutionStorage
{
    /// <summary>
    /// Defines storage for import run to store all imported data for connector space
    /// </summary>
    public interface IImportExecutionStorage
    {
        /// <summary>
        /// Connection for what this storage is
        /// </summary>
        Guid ConnectionId { get; }

        /// <summary>
        /// List of attributes what could be used as imet identifiers. Those are distinct attributes in our internal model, regardless of attributes in connector space
        /// </summary>
        QcAttributeNameCollection UniqueIdAttributes { get; }

        /// <summary>
        /// CS object type
        /// </summary>
        string ObjectType { get; }

        /// <summary>
        /// Get Import Info for this connection
        /// </summary>
        ImportedDataContext ContextForImport { get; }

        /// <summary>
        /// Creates importer which is configured to perform import without duplicate anchors consideration
        /// </summary>
        /// <returns></returns>
        IImporter CreateFullModeImporter();

        /// <summary>
        /// Creates importer which is configured to perform import in delta (incremental) mode
        /// </summary>
        /// <returns></returns>
        IImporter CreateDeltaModeImporter();

        /// <summary>
        /// Creates importer which is configured to consider duplicate anchors
        /// </summary>
        /// <returns></returns>
        IImporter CreateConsiderDuplicateAnchorImporter();

        /// <summary>
        /// Imports references
        /// /// </summary>
        /// <param name="rootEntry">Object which reference attribute references will be imported for</param>
        /// <param name="refAttrName">Reference attribute name to import for</param>
        /// <param name="references">Reference attribute values to import</param>
        void ImportReferences(SystemEntry rootEntry, string refAttrName, IEnumerable<SystemEntry> references);

        /// <summary>
        /// Copies data from another import execution storage. Used to copy data from one test mode run to another
        /// </summary>
        /// <param name="sourceStorage">Storage to copy from</param>
        /// <param name="copyReferences">Specify if references also must be copied</param>
        void CopyFromStorage(IImportExecutionStorage sourceStorage, bool copyReferences);

        /// <summary>
        /// Go throughout data and finds objects with non-unique anchors
        /// </summary>
        void CheckAnchorUniquiness();

        /// <summary>
        /// Returns count of objects what is considered as duplicate ones
        /// </summary>
        /// <returns></returns>
        int GetDuplicateAnchorCount();
        
        /// <summary>
        /// Perform copying data from sub space with set flag IsImportedLastRun
        /// </summary>
        /// <param name="sourceSubSpace">Sub space to copy from</param>
        /// <param name="copyReferences">Should copy references too</param>
        /// <param name="setIsImportedLastRun"></param>
        /// <returns>Import info for sub space after data has copied</returns>
        ImportedDataContext CopyDataFromConnectorSubSpace(IConnectorSubSpace sourceSubSpace, bool copyReferences, bool setIsImportedLastRun);

        /// <summary>
        /// Saves import cookie
        /// </summary>
        /// <param name="importCookie"></param>
        void SaveImportCookie(string importCookie);

        #region Data retrieval methods
        /// <summary>
        /// Gets count of all objects in sub-space
        /// </summary>
        /// <returns></returns>
        int GetAllObjectsCount();

        /// <summary>
        /// Gets count of all objects in sub-space which haven't filtered status
        /// </summary>
        /// <returns></returns>
        int GetAllNotFilteredObjectsCount();

        /// <summary>
        /// Gets count of all objects in sub-space which have filtered status
        /// </summary>
        /// <returns></returns>
        int GetAllFilteredObjectsCount();

        /// <summary>
        /// Gets count of all objects which has been imported during last run
        /// </summary>
        /// <returns></returns>
        int GetImportedObjectsCount();

        /// <summary>
        /// Gets count of all objects which has been imported during last run and which haven't filtered status
        /// </summary>
        /// <returns></returns>
        int GetImportedNotFilteredObjectsCount();

        /// <summary>
        /// Gets count of all objects which has been imported during last run and which have filtered status
        /// </summary>
        /// <returns></returns>
        int GetImportedFilteredObjectsCount();

        /// <summary>
        /// Gets all objects in sub-space.
        /// </summary>
        /// <returns></returns>
        IEnumerable<SystemEntry> GetAllObjects();

        /// <summary>
        /// Gets all objects in sub-space which haven't filtered status
        /// </summary>
        /// <returns></returns>
        IEnumerable<SystemEntry> GetAllNotFilteredObjects();

        /// <summary>
        /// Gets all objects in sub-space which have filtered status
        /// </summary>
        /// <returns></returns>
        IEnumerable<SystemEntry> GetAllFilteredObjects();

        /// <summary>
        /// Gets objects imported during last import
        /// </summary>
        /// <returns></returns>
        IEnumerable<SystemEntry> GetImportedObjects();

        /// <summary>
        /// Gets objects imported during last import which haven't filtered status
        /// </summary>
        /// <returns></returns>
        IEnumerable<SystemEntry> GetImportedNotFilteredObjects();

        /// <summary>
        /// Gets objects imported during last import which have filtered status
        /// </summary>
        /// <returns></returns>
        IEnumerable<SystemEntry> GetImportedFilteredObjects();

        /// <summary>
        /// Gets import info object for specified connector space sub-space
        /// </summary>
        /// <param name="filters">Optional, filters attributes to return</param>
        /// <param name="topNumber">Optional, specify max number of objects to return</param>
        /// <returns></returns>
        IEnumerable<SystemEntry> GetImportInfoObjects(PropertyFilter[] filters, int topNumber);

        /// <summary>
        /// Gets duplicate source anchors
        /// </summary>
        /// <param name="filters">Optional, filters attributes to return</param>
        /// <param name="topNumber">Optional, specify max number of objects to return</param>
        /// <returns></returns>
        IEnumerable<SystemEntry> GetDuplicateAnchorSourceObjects(Guid anchor, PropertyFilter[] filters,
            int topNumber);

        int GetDuplicateAnchorSourceObjectsCount(Guid anchor);

        /// <summary>
        /// Gets all objects in sub-space with specified filters applied
        /// </summary>
        /// <param name="filters">Optional, filters attributes to return</param>
        /// <param name="topNumber">Optional, specify max number of objects to return</param>
        /// <returns></returns>
        IEnumerable<SystemEntry> GetAllObjects(PropertyFilter[] filters, int topNumber);

        /// <summary>
        /// Gets all objects in sub-space which haven't filtered status with specified filters applied
        /// </summary>
        /// <param name="filters">Optional, filters attributes to return</param>
        /// <param name="topNumber">Optional, specify max number of objects to return</param>
        /// <returns></returns>
        IEnumerable<SystemEntry> GetAllNotFilteredObjects(PropertyFilter[] filters, int topNumber);

        /// <summary>
        /// Gets all objects in sub-space which have filtered status with specified filters applied
        /// </summary>
        /// <param name="filters">Optional, filters attributes to return</param>
        /// <param name="topNumber">Optional, specify max number of objects to return</param>
        /// <returns></returns>
        IEnumerable<SystemEntry> GetAllFilteredObjects(PropertyFilter[] filters, int topNumber);

        /// <summary>
        /// Gets objects imported during last import
        /// </summary>
        /// <param name="filters">Optional, filters attributes to return</param>
        /// <param name="topNumber">Optional, specify max number of objects to return</param>
        /// <returns></returns>
        IEnumerable<SystemEntry> GetImportedObjects(PropertyFilter[] filters, int topNumber);

        /// <summary>
        /// Gets objects imported during last import which haven't filtered status
        /// </summary>
        /// <param name="filters">Optional, filters attributes to return</param>
        /// <param name="topNumber">Optional, specify max number of objects to return</param>
        /// <returns></returns>
        IEnumerable<SystemEntry> GetImportedNotFilteredObjects(PropertyFilter[] filters, int topNumber);

        /// <summary>
        /// Gets objects imported during last import which have filtered status
        /// </summary>
        /// <param name="filters">Optional, filters attributes to return</param>
        /// <param name="topNumber">Optional, specify max number of objects to return</param>
        /// <returns></returns>
        IEnumerable<SystemEntry> GetImportedFilteredObjects(PropertyFilter[] filters, int topNumber);

        /// <summary>
        /// Gets number of stored references for the specified source object and reference attribute
        /// </summary>
        /// <param name="rootObjectAnchor"></param>
        /// <param name="refAttrName"></param>
        /// <returns></returns>
        int GetReferencesCount(Guid rootObjectAnchor, string refAttrName);

        /// <summary>
        /// Returns domains values for specified reference attribute for certain object
        /// </summary>
        /// <param name="rootEntry">Object which reference attribute references will be imported for</param>
        /// <param name="refAttrName">Reference attribute name to import for</param>
        /// <returns></returns>
        IEnumerable<SystemEntry> GetReferences(SystemEntry rootEntry, string refAttrName);

        /// <summary>
        /// Returns domains values for specified reference attribute for certain object
        /// </summary>
        /// <param name="rootEntry">Object which reference attribute references will be imported for</param>
        /// <param name="refAttrName">Reference attribute name to import for</param>
        /// <param name="filters">Optional, filters attributes to return</param>
        /// <param name="topNumber">Optional, specify max number of objects to return</param>
        /// <returns></returns>
        IEnumerable<SystemEntry> GetReferences(SystemEntry rootEntry, string refAttrName, PropertyFilter[] filters, int topNumber);

        /// <summary>
        /// Gets single object by it's anchor
        /// </summary>
        /// <param name="objectAnchor"></param>
        /// <returns></returns>
        SystemEntry GetObject(Guid objectAnchor);

        /// <summary>
        /// Gets list of reference attributes for which references already imported/loaded
        /// </summary>
        /// <param name="forEntry">Object to get list for</param>
        /// <returns></returns>
        QcAttributeNameCollection GetLoadedReferenceAttributes(SystemEntry forEntry);

        /// <summary>
        /// Gets entry parent if any 
        /// </summary>
        /// <param name="forEntry">Get parent for this object</param>
        /// <returns></returns>
        SystemEntry GetParent(SystemEntry forEntry);

        /// <summary>
        /// Save parent
        /// </summary>
        /// <param name="forEntry">Object to save parent for</param>
        /// <param name="parent">Parent to save</param>
        void SaveParent(SystemEntry forEntry, SystemEntry parent);
        #endregion

    }
}
