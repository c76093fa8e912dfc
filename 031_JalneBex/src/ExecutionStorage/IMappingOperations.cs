/*
 * Declares the operations of a mapping session. Mapping data blanks are read per connection and
 * saved back once filled, and Calc methods classify objects as already mapped, mapped by rules,
 * ambiguous or not mapped. Manual operations can be saved or undone. Results are read as counts or
 * enumerations, optionally narrowed by property filters, a connection ID and a topNumber limit.
 */
using System;
using System.Collections.Generic;
using JalneBex.ConnectorModel;
using JalneBex.Common.Operations;
using JalneBex.MappingStorage;
using JalneBex.ServiceModel;

namespace JalneBex.ExecutionStorage
{
    /// <summary>
    /// Provides access to the mapping session information.
    /// </summary>
    public interface IMappingOperations
    {
        IEnumerable<IMappingDataBlank> GetMappingDataBlanks(Guid connectionId);

        void SaveFilledMappingDataBlanks(IEnumerable<IMappingDataBlank> filledMappingDataBlanks);

        /// <summary>
        /// Takes the mapping sub-storage of one linked object-type pair, as
        /// UnmapAlreadyMappedObjects does.
        /// </summary>
        void CalcAlreadyMappedObjects(IMappingSubStorage mappingSubStorage);

        void UnmapAlreadyMappedObjects(IMappingSubStorage mappingSubStorage);

        void CalcObjectsMappedByRules();

        void CalcMappingAmbiguities();

        void CalcNotMappedObjects();

        void SaveManualMappingOperation(IMappingOperation operation);

        void UndoMappingOperation(IMappingOperation operation);

        int GetAllMappingOperationsCount();

        int GetAlreadyMappedOperationsCount();

        int GetNewMappingOperationsCount();

        int GetClearMappingOperationsCount();

        /// <summary>
        /// Ambiguity and not-mapped counts are per connection, unlike the operation counts above,
        /// which take no argument.
        /// </summary>
        int GetAmbiguityObjectsCount(Guid connectionId);

        int GetNotMappedObjectsCount(Guid connectionId);

        IEnumerable<IMappingOperation> GetAllMappingOperations();

        IEnumerable<IMappingOperation> GetNewMappingOperations();

        IEnumerable<IMappingOperation> GetAlreadyMappedOperations();

        IEnumerable<IMappingOperation> GetClearMappingOperations();

        /// <summary>
        /// filteredConnectionId narrows operations to one connection alongside the property
        /// filters, and topNumber caps the result size.
        /// </summary>
        IEnumerable<IMappingOperation> GetAllMappingOperations(PropertyFilter[] filters, Guid filteredConnectionId, int topNumber);

        IEnumerable<IMappingOperation> GetNewMappingOperations(PropertyFilter[] filters, Guid filteredConnectionId, int topNumber);

        IEnumerable<IMappingOperation> GetAlreadyMappedOperations(PropertyFilter[] filters, Guid filteredConnectionId, int topNumber);

        IEnumerable<IMappingOperation> GetClearMappingOperations(PropertyFilter[] filters, Guid filteredConnectionId, int topNumber);

        IEnumerable<SystemEntry> GetAmbiguityObjects(Guid connectionId);

        IEnumerable<SystemEntry> GetNotMappedObjects(Guid connectionId);

        /// <summary>
        /// Combines the two groups above, matching the NotMappedAndAmbiguityObjects counter type.
        /// </summary>
        IEnumerable<SystemEntry> GetNotMappedAndAmbiguityObjects(Guid connectionId);

        IEnumerable<SystemEntry> GetAmbiguityObjects(Guid connectionId, PropertyFilter[] filters, int topNumber);

        IEnumerable<SystemEntry> GetNotMappedObjects(Guid connectionId, PropertyFilter[] filters, int topNumber);

        IEnumerable<SystemEntry> GetNotMappedAndAmbiguityObjects(Guid connectionId, PropertyFilter[] filters, int topNumber);
    }
}
