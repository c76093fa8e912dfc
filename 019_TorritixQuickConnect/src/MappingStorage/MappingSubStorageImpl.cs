/*
 * Presents one linked object types pair as its own mapping and merge store by holding only that
 * pair's id and the parent storage, and forwarding every call to the parent with the id added. All
 * data, tables and connections belong to the parent; this class keeps no state beyond its two
 * readonly fields, and LinkedConnectionsPairId is read from the parent each time. The internal
 * InsertAlreadyMappedObjects overloads differ only in the static types of the target table and of
 * the source and target, and C# picks the matching parent overload at compile time.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.ConnectorSpace;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.QcDbConnection;


namespace Torritix.QuickConnect.MappingStorage
{
    /// <summary>
    /// Mapping calls and merging calls both reach the same parent object, so both sets of data for
    /// this pair go through one storage.
    /// </summary>
    internal class MappingSubStorageImpl : IMappingSubStorage, IMergeStorage
    {
        private readonly Guid linkedObjectTypesPairId;
        /// <summary>
        /// Created and owned elsewhere; this class never disposes or replaces it.
        /// </summary>
        private readonly MappingStorageImpl parent;

        public MappingSubStorageImpl(Guid linkedObjectTypesPairId, MappingStorageImpl parent)
        {
            this.linkedObjectTypesPairId = linkedObjectTypesPairId;
            this.parent = parent;
        }

        #region IMappingStorage Members

        public Guid LinkedConnectionsPairId
        {
            get { return parent.LinkedConnectionsPairId; }
        }

        public Guid LinkedObjectTypesPairId
        {
            get { return linkedObjectTypesPairId; }
        }

        public void SaveMappingData(MappingData data)
        {
            // The parent receives linkedObjectTypesPairId with every call, which is how calls from
            // different sub-storages of one parent are told apart.
            parent.SaveMappingData(data, linkedObjectTypesPairId);
        }

        public MappingData GetMappingDataFor(Guid connectionId, Guid objectAnchor)
        {
            return parent.GetMappingDataFor(connectionId, objectAnchor, linkedObjectTypesPairId);
        }

        public IEnumerable<MappingData> GetAllMappingData()
        {
            return parent.GetAllMappingData(linkedObjectTypesPairId);
        }

        public void Unmap(MappingData data)
        {
            parent.Unmap(data, linkedObjectTypesPairId);
        }

        public void UnmapObject(Guid connectionId, Guid objectAnchor)
        {
            parent.UnmapObject(connectionId, objectAnchor, linkedObjectTypesPairId);
        }

        public void UnmapAll()
        {
            parent.UnmapAll(linkedObjectTypesPairId);
        }

        #endregion

        #region IMergeStorage Methods

        /// <summary>
        /// The parent receives both the merging key and this pair's id.
        /// </summary>
        public void SaveMergingData(MergingDataKey key, QcMergedAttributeValues mergedAttributeValues)
        {
            parent.SaveMergingData(key, mergedAttributeValues, linkedObjectTypesPairId);
        }

        public QcMergedAttributeValues GetMergingData(MergingDataKey key)
        {
            return parent.GetMergingData(key, linkedObjectTypesPairId);
        }

        #endregion

        #region call through function

        /// <summary>
        /// The connection is the caller's, not one opened here, so the insert runs under whatever
        /// transaction or lock the caller already holds.
        /// </summary>
        internal void InsertAlreadyMappedObjects(MappedTable toTable, ImportExecutionStorage sourceImportStorage,
                                                 ImportExecutionStorage targetImportStorage,
                                                 IQcDbConnection dbConnection)
        {
            parent.InsertAlreadyMappedObjects(linkedObjectTypesPairId, toTable, sourceImportStorage, targetImportStorage, dbConnection);
        }

        internal void InsertAlreadyMappedObjects(ClearMappingTable toTable, ImportExecutionStorage sourceImportStorage,
                                                 ImportExecutionStorage targetImportStorage,
                                                 IQcDbConnection dbConnection)
        {
            parent.InsertAlreadyMappedObjects(linkedObjectTypesPairId, toTable, sourceImportStorage, targetImportStorage, dbConnection);
        }

        internal void InsertAlreadyMappedObjects(MappingDictionaryTable toTable, ImportExecutionStorage sourceImportStorage,
                                                 ImportExecutionStorage targetImportStorage,
                                                 IQcDbConnection dbConnection)
        {
            parent.InsertAlreadyMappedObjects(linkedObjectTypesPairId, toTable, sourceImportStorage, targetImportStorage, dbConnection);
        }

        /// <summary>
        /// This and the following overloads accept a ConnectorSubSpace in place of an import
        /// execution storage on the source side, the target side or both.
        /// </summary>
        internal void InsertAlreadyMappedObjects(MappingDictionaryTable toTable, ConnectorSubSpace sourceSubSpace,
                                                 ImportExecutionStorage targetImportStorage,
                                                 IQcDbConnection dbConnection)
        {
            parent.InsertAlreadyMappedObjects(linkedObjectTypesPairId, toTable, sourceSubSpace, targetImportStorage, dbConnection);
        }

        internal void InsertAlreadyMappedObjects(MappingDictionaryTable toTable, ImportExecutionStorage sourceImportStorage,
                                                 ConnectorSubSpace targetSubSpace, IQcDbConnection dbConnection)
        {
            parent.InsertAlreadyMappedObjects(linkedObjectTypesPairId, toTable, sourceImportStorage, targetSubSpace, dbConnection);
        }

        internal void InsertAlreadyMappedObjects(MappingDictionaryTable toTable, ConnectorSubSpace sourceSubSpace,
                                                 ConnectorSubSpace targetSubSpace, IQcDbConnection dbConnection)
        {
            parent.InsertAlreadyMappedObjects(linkedObjectTypesPairId, toTable, sourceSubSpace, targetSubSpace, dbConnection);
        }

        #endregion
    }
}
