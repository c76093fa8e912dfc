using System;
using System.Collections.Generic;
using Torritix.QuickConnect.MappingStorage;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ExecutionStorage
{
    /// <summary>
    /// Defines operations on mapped data and mapping operations
    /// </summary>
    public interface IMappingOperations
    {
        /// <summary>
        /// Calc mapping data blanks for specified connection
        /// </summary>
        /// <param name="connectionId"></param>
        /// <returns></returns>
        IEnumerable<IMappingDataBlank> GetMappingDataBlanks(Guid connectionId);

        /// <summary>
        /// Saves filled mapping data blanks
        /// </summary>
        /// <param name="filledMappingDataBlanks"></param>
        void SaveFilledMappingDataBlanks(IEnumerable<IMappingDataBlank> filledMappingDataBlanks);

        /// <summary>
        /// Calculates mapping operations for records are already mapped
        /// </summary>
        /// <param name="mappingSubStorage"></param>
        void CalcAlreadyMappedObjects(IMappingSubStorage mappingSubStorage);

        /// <summary>
        /// Calculates unmapping operations for records are already mapped
        /// </summary>
        /// <param name="mappingSubStorage"></param>
        void UnmapAlreadyMappedObjects(IMappingSubStorage mappingSubStorage);

        /// <summary>
        /// Calculates mapping operaions for records mapped by rules
        /// </summary>
        void CalcObjectsMappedByRules();

        /// <summary>
        /// Calculates ambiguities on base of mapping data blanks
        /// </summary>
        void CalcMappingAmbiguities();

        /// <summary>
        /// Calculates info about not mapped objects
        /// </summary>
        void CalcNotMappedObjects();

        /// <summary>
        /// Save manual operation
        /// </summary>
        /// <param name="operation"></param>
        void SaveManualMappingOperation(IMappingOperation operation);

        /// <summary>
        /// Undo shared mapping operation
        /// </summary>
        /// <param name="operation"></param>
        void UndoMappingOperation(IMappingOperation operation);

        /// <summary>
        /// Calculates mapping operations for records that should be mapped via shared storage
        /// </summary>
        void CalcSharedMappedObjects(ISharedMappingSubStorage mappingSubStorage);

        #region Data retrieval functions
        
        /// <summary>
        /// Gets count of total mapping operations
        /// </summary>
        /// <returns></returns>
        int GetAllMappingOperationsCount();

        /// <summary>
        /// Gets count of mapping operations for already mapped objects
        /// </summary>
        /// <returns></returns>
        int GetAlreadyMappedOperationsCount();

        /// <summary>
        /// Gets count of mapping operations for new mapped objects
        /// </summary>
        /// <returns></returns>
        int GetNewMappingOperationsCount();

        /// <summary>
        /// Gets count of mapping operations for unmapped (cleared) objects
        /// </summary>
        /// <returns></returns>
        int GetClearMappingOperationsCount();

        /// <summary>
        /// Gets count of ambiguity entries for specified connection
        /// </summary>
        /// <param name="connectionId"></param>
        /// <returns></returns>
        int GetAmbiguityObjectsCount(Guid connectionId);

        /// <summary>
        /// Gets count of objects already not mapped at all for specified connection
        /// </summary>
        /// <param name="connectionId"></param>
        /// <returns></returns>
        int GetNotMappedObjectsCount(Guid connectionId);

        /// <summary>
        /// Gets total mapping operations
        /// </summary>
        /// <returns></returns>
        IEnumerable<IMappingOperation> GetAllMappingOperations();

        /// <summary>
        /// Gets mapping operations for new mapped objects
        /// </summary>
        /// <returns></returns>
        IEnumerable<IMappingOperation> GetNewMappingOperations();

        /// <summary>
        /// Gets mapping operations for already mapped objects
        /// </summary>
        /// <returns></returns>
        IEnumerable<IMappingOperation> GetAlreadyMappedOperations();

        /// <summary>
        /// Gets mapping operations for unmapped (cleared) objects
        /// </summary>
        /// <returns></returns>
        IEnumerable<IMappingOperation> GetClearMappingOperations();

        /// <summary>
        /// Gets ambiguity entries
        /// </summary>
        /// <param name="connectionId"></param>
        /// <returns></returns>
        IEnumerable<SystemEntry> GetAmbiguityObjects(Guid connectionId);

        /// <summary>
        /// Gets not mapped objects
        /// </summary>
        /// <param name="connectionId"></param>
        /// <returns></returns>
        IEnumerable<SystemEntry> GetNotMappedObjects(Guid connectionId);

        /// <summary>
        /// Gets not mapped objects and ambiguity entries
        /// </summary>
        /// <param name="connectionId"></param>
        /// <returns></returns>
        IEnumerable<SystemEntry> GetNotMappedAndAmbiguityObjects(Guid connectionId);

        /// <summary>
        /// Gets total mapping operations
        /// </summary>
        /// <param name="filters"></param>
        /// <param name="filteredConnectionId"></param>
        /// <param name="topNumber"></param>
        /// <returns></returns>
        IEnumerable<IMappingOperation> GetAllMappingOperations(PropertyFilter[] filters, Guid filteredConnectionId, int topNumber);

        /// <summary>
        /// Gets mapping operations for new mapped objects
        /// </summary>
        /// <param name="filters"></param>
        /// <param name="filteredConnectionId"></param>
        /// <param name="topNumber"></param>
        /// <returns></returns>
        IEnumerable<IMappingOperation> GetNewMappingOperations(PropertyFilter[] filters, Guid filteredConnectionId, int topNumber);

        /// <summary>
        /// Gets mapping operations for already mapped objects
        /// </summary>
        /// <param name="filters"></param>
        /// <param name="filteredConnectionId"></param>
        /// <param name="topNumber"></param>
        /// <returns></returns>
        IEnumerable<IMappingOperation> GetAlreadyMappedOperations(PropertyFilter[] filters, Guid filteredConnectionId, int topNumber);

        /// <summary>
        /// Gets mapping operations for unmapped (cleared) objects
        /// </summary>
        /// <param name="filters"></param>
        /// <param name="filteredConnectionId"></param>
        /// <param name="topNumber"></param>
        /// <returns></returns>
        IEnumerable<IMappingOperation> GetClearMappingOperations(PropertyFilter[] filters, Guid filteredConnectionId, int topNumber);

        /// <summary>
        /// Gets ambiguity entries
        /// </summary>
        /// <param name="connectionId"></param>
        /// <param name="filters"></param>
        /// <param name="topNumber"></param>
        /// <returns></returns>
        IEnumerable<SystemEntry> GetAmbiguityObjects(Guid connectionId, PropertyFilter[] filters, int topNumber);

        /// <summary>
        /// Gets not mapped objects
        /// </summary>
        /// <param name="connectionId"></param>
        /// <param name="filters"></param>
        /// <param name="topNumber"></param>
        /// <returns></returns>
        IEnumerable<SystemEntry> GetNotMappedObjects(Guid connectionId, PropertyFilter[] filters, int topNumber);

        /// <summary>
        /// Gets not mapped objects and ambiguity entries
        /// </summary>
        /// <param name="connectionId"></param>
        /// <param name="filters"></param>
        /// <param name="topNumber"></param>
        /// <returns></returns>
        IEnumerable<SystemEntry> GetNotMappedAndAmbiguityObjects(Guid connectionId, PropertyFilter[] filters, int topNumber);

        /// <summary>
        /// Gets entries associated with specified entry. What is related entry consdered to be depends on what entry is, target or source. And also depends on mapping condition rule.
        /// </summary>
        /// <param name="connectionId"></param>
        /// <param name="entry"></param>
        /// <param name="topNumber">Max number of entries to obtain</param>
        /// <returns></returns>
        IEnumerable<SystemEntry> GetRelatedObjects(Guid connectionId, SystemEntry entry, int topNumber);

        #endregion
    }
}
