using System;
using System.Collections.Generic;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using System.Linq;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Base for sync history stores. The public members serve callers directly. The internal
    /// overloads come in pairs: one scoped by workflow run plus step run, the other by mapping run
    /// alone, and the detail providers choose between them.
    /// </summary>
    public abstract class QcSyncHistoryManager : IQcSyncHistoryManager
    {
        /// <summary>
        /// Returns workflow run summary
        /// </summary>
        /// <param name="workflowRunId">Workflow run identifier</param>
        /// <returns>Workflow run summary details</returns>
        public abstract QcWorkflowRunSummary GetWorkflowRunSummary(long workflowRunId);

        /// <summary>
        /// Returns mapping run summary
        /// </summary>
        /// <param name="mappingRunId">Mapping run identifier</param>
        /// <returns>Mapping run summary details</returns>
        public abstract QcMappingRunSummary GetMappingRunSummary(long mappingRunId);

        /// <summary>
        /// Returns mapping run summaries based on filter
        /// </summary>
        /// <param name="qcFilter">Filter to filter mapping runs</param>
        /// <returns>Mapping run summaries</returns>
        public abstract IEnumerable<QcMappingRunSummary> GetMappingRunSummaries(QcMappingSyncHistoryQueryFilter qcFilter);


        /// <summary>
        /// Returns workflow run summaries based on filter
        /// </summary>
        /// <param name="qcFilter">Filter to filter workflow runs</param>
        /// <returns>Workflow run summaries</returns>
        public abstract IEnumerable<QcWorkflowRunSummary> GetWorkflowRunSummaries(QcWorkflowSyncHistoryQueryFilter qcFilter);

        /// <summary>
        /// Returns workflow step run summaries
        /// </summary>
        /// <param name="workflowRunId">Workflow run identifier</param>
        /// <returns>Workflow step run summaries</returns>
        public abstract IEnumerable<QcWorkflowStepRunSummary> GetWorkflowStepRunSummaries(long workflowRunId);

        /// <summary>
        /// Return workflow step runs added within certain time (based on scenario)
        /// </summary>
        /// <param name="runSummary">Workflow run summary</param>
        /// <returns>Workflow step run summaries</returns>
        public abstract IEnumerable<QcWorkflowStepRunSummary> GetWorkflowStepRunSummaries(QcWorkflowRunSummary runSummary);

        /// <summary>
        /// Returns workflow step run details summary
        /// </summary>
        /// <param name="runSummary">Workflow step run summary</param>
        /// <returns>Workflow step run details summary</returns>
        public abstract QcWorkflowStepRunDetailsProvider GetWorkflowStepRunDetails(QcWorkflowStepRunSummary runSummary);


        /// <summary>
        /// Counterpart of GetWorkflowStepRunDetails for mapping runs. The provider it returns is
        /// expected to use the mapping-run overloads below.
        /// </summary>
        public abstract QcMappingRunDetailsProvider GetMappingRunDetails(QcMappingRunSummary runSummary);
        
        /// <summary>
        /// Returns operation results
        /// </summary>
        /// <param name="qcOperationResultsFilter">Operation results filter</param>
        /// <returns>Operation results based on filter</returns>
        public abstract IEnumerable<QcOperationResult> GetOperationResults(QcOperationResultsFilter qcOperationResultsFilter);                  

        /// <summary>
        /// Returns operations which have reference attributes in import payload for target system
        /// </summary>
        /// <param name="rootOperation">Ext(s) preceding operation</param>
        /// <param name="attributeName">Attribute name</param>
        /// <param name="filter">Optional filter to filter entries (including reference attribute values inside)</param>
        /// <returns>Operations which have reference attributes in import payload for target system</returns>
        public abstract IEnumerable<QcReferenceAttributeOperation> GetOperationsForTgtReferenceAttributeValues(
            QcOperation rootOperation, string attributeName, QcEntryFilter filter);

        #region Internal methods

        /// <summary>
        /// Returns object results of counter result set
        /// </summary>
        /// <param name="workflowRunId">Query filter - Workflow run identifier</param>
        /// <param name="workflowStepRunId">Query filter - Workflow step run identifier</param>
        /// <param name="counterDescriptor">Counter for which to return system entries</param>
        /// <param name="filter">Optional filter to filter entries by</param>
        /// <returns>Series of system entries</returns>
        internal abstract IEnumerable<SystemEntry> GetCounterResultsAsSystemEntry(long workflowRunId,
                                                                                   long workflowStepRunId,
                                                                                   ObjectsCounterDescriptor
                                                                                       counterDescriptor,
                                                                                   QcEntryFilter filter);
        
        /// <summary>
        /// Returns object results of counter result set
        /// </summary>
        /// <param name="mappingRunId">Query filter - Mapping run identifier</param>        
        /// <param name="counterDescriptor">Counter for which to return system entries</param>
        /// <param name="filter">Optional filter to filter entries by</param>
        /// <returns>Series of system entries</returns>
        internal abstract IEnumerable<SystemEntry> GetCounterResultsAsSystemEntry(long mappingRunId,                                                                                   
                                                                                   ObjectsCounterDescriptor
                                                                                       counterDescriptor,
                                                                                   QcEntryFilter filter);

        /// <summary>
        /// Returns mapping operations of counter result set
        /// </summary>
        /// <param name="workflowRunId">Query filter - Workflow run identifier</param>
        /// <param name="workflowStepRunId">Query filter - Workflow step run identifier</param>
        /// <param name="counterDescriptor">Counter for which to return mapping operations</param>
        /// <param name="filter">Optional filter to filter mapping operations</param>
        /// <returns>Series of mapping operations</returns>
        internal abstract IEnumerable<QcMappedObjectsPair> GetCounterResultsAsMappingOperations(long workflowRunId,
                                                                                         long workflowStepRunId,
                                                                                         ObjectsCounterDescriptor
                                                                                             counterDescriptor,
                                                                                         QcMappedObjectsPairFilter
                                                                                             filter);

        /// <summary>
        /// Returns mapping operations of counter result set
        /// </summary>
        /// <param name="mappingRunId">Query filter - Mapping run identifier</param>        
        /// <param name="counterDescriptor">Counter for which to return mapping operations</param>
        /// <param name="filter">Optional filter to filter mapping operations</param>
        /// <returns>Series of mapping operations</returns>
        internal abstract IEnumerable<QcMappedObjectsPair> GetCounterResultsAsMappingOperations(long mappingRunId,                                                                                          
                                                                                         ObjectsCounterDescriptor
                                                                                             counterDescriptor,
                                                                                         QcMappedObjectsPairFilter
                                                                                             filter);

        /// <summary>
        /// Returns mapping operations of counter result set
        /// </summary>
        /// <param name="workflowRunId">Query filter - Workflow run identifier</param>
        /// <param name="workflowStepRunId">Query filter - Workflow step run identifier</param>
        /// <param name="counterDescriptor">Counter for which to return mapping operations</param>
        /// <param name="filter">Optional filter to filter mapping operations</param>
        /// <param name="qcMappingOperationResultToStart">If filled in, represents the mapping operations from which to return results</param>
        /// <returns>Series of mapping operations</returns>
        internal abstract IEnumerable<QcMappingOperationResult> GetCounterResultsAsMappingOperationResults(
            long workflowRunId,
            long workflowStepRunId,
            ObjectsCounterDescriptor counterDescriptor, QcMappedObjectsPairFilter filter,
            QcMappingOperationResult qcMappingOperationResultToStart);

        /// <summary>
        /// Returns mapping operations of counter result set
        /// </summary>
        /// <param name="mappingRunId">Query filter - Mapping run identifier</param>
        /// <param name="counterDescriptor">Counter for which to return mapping operations</param>
        /// <param name="filter">Optional filter to filter mapping operations</param>
        /// <param name="qcMappingOperationResultToStart">If filled in, represents the mapping operations from which to return results</param>
        /// <returns>Series of mapping operations</returns>
        internal abstract IEnumerable<QcMappingOperationResult> GetCounterResultsAsMappingOperationResults(
            long mappingRunId,            
            ObjectsCounterDescriptor counterDescriptor, QcMappedObjectsPairFilter filter,
            QcMappingOperationResult qcMappingOperationResultToStart);

        /// <summary>
        /// Returns operations of counter result set
        /// </summary>
        /// <param name="workflowRunId">Query filter - Workflow run identifier</param>
        /// <param name="workflowStepRunId">Query filter - Workflow step run identifier</param>
        /// <param name="counterDescriptor">Counter</param>
        /// <param name="qcOperationsFilter">Filter</param>
        /// <returns>Series of operations</returns>
        internal abstract IEnumerable<QcOperation> GetCounterResultsAsOperations(long workflowRunId,
                                                                          long workflowStepRunId,
                                                                          OperationsCounterDescriptor counterDescriptor,
                                                                          QcOperationsFilter qcOperationsFilter);

        /// <summary>
        /// Returns operations of counter result set
        /// </summary>
        /// <param name="workflowRunId">Query filter - Workflow run identifier</param>
        /// <param name="workflowStepRunId">Query filter - Workflow step run identifier</param>
        /// <param name="counterDescriptor">Counter</param>
        /// <param name="qcOperationsFilter">Filter</param>
        /// <param name="operationResultToStart">Operation result to start retrieval with (paging)</param>
        /// <returns>Series of operations</returns>
        internal abstract IEnumerable<QcOperationResult> GetCounterResultsAsOperationResults(long workflowRunId,
            long workflowStepRunId,
            OperationsCounterDescriptor counterDescriptor, QcOperationsFilter qcOperationsFilter,
            IOperationResult operationResultToStart);

        /// <summary>
        /// Filter-only overload. Here no run ids or counter descriptor are passed, so any scoping
        /// has to come from the filter.
        /// </summary>
        internal abstract IEnumerable<QcOperationResult> GetCounterResultsAsOperationResults(
            QcOperationResultsFilter qcOperationResultsFilter);

        /// <summary>
        /// Step-run scoped duplicate lookup. The connection id chooses the side whose duplicates
        /// are returned.
        /// </summary>
        internal abstract IEnumerable<SystemEntry> GetDuplicateAnchorEntries(
            long workflowRunId,
            long workflowStepRunId,
            SystemEntry entry, Guid connectionId, QcEntryFilter filter);

        /// <summary>
        /// Mapping-run counterpart of the step-run duplicate lookup. The mapping run id alone
        /// scopes the query.
        /// </summary>
        internal abstract IEnumerable<SystemEntry> GetDuplicateAnchorEntries
            (long mappingRunId,  
            SystemEntry entry, Guid connectionId, QcEntryFilter filter);

        /// <summary>
        /// Mapping-run overload of the related-objects lookup. The connection id chooses the side
        /// in which related objects are sought.
        /// </summary>
        internal abstract IEnumerable<SystemEntry> GetRealedObjects(long mappingRunId,                                                                   
                                                                             Guid connectionId, SystemEntry sourceEntry);

        /// <summary>
        /// Step-run overload used by the workflow step run details provider. The entry given is the
        /// one whose relations are listed.
        /// </summary>
        internal abstract IEnumerable<SystemEntry> GetRealedObjects(long workflowRunId,
                                                                                       long workflowStepRunId,
                                                                                       Guid connectionId,
                                                                                       SystemEntry sourceEntry);

        /// <summary>
        /// Returns the reference attributes loaded for an entry on one connection in one step run.
        /// It has no mapping-run overload.
        /// </summary>
        internal abstract QcAttributeNameCollection GetLoadedReferenceAttributes(long workflowRunId,
                                                                                  long workflowStepRunId, Guid connectionId, SystemEntry entry);

        /// <summary>
        /// The attribute name selects which reference attribute's values are returned. The filter
        /// is optional, and callers pass null.
        /// </summary>
        internal abstract IEnumerable<SystemEntry> GetReferenceAttributeValues(long workflowRunId,
                                                                                long workflowStepRunId,
                                                                                Guid connectionId, 
                                                                                SystemEntry entry, 
                                                                                string attributeName, QcEntryFilter filter);


        /// <summary>
        /// Source-only by contract, so no connection id is taken. Returns the reference values of
        /// the named attribute that were not mapped.
        /// </summary>
        internal abstract IEnumerable<SystemEntry> GetSourceNotMappedReferenceAttributeValues(
            long workflowRunId,
            long workflowStepRunId,
            SystemEntry entry, string attributeName, QcEntryFilter filter);
        
        #endregion
    }
}
