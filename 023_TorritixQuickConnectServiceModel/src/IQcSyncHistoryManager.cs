using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Provides access to the synchronization history of workflow and mapping runs.
    /// </summary>
    public interface IQcSyncHistoryManager
    {
        /// <summary>
        /// Gets the run summary of a workflow run.
        /// </summary>
        /// <param name="workflowRunId">The workflow run ID.</param>
        QcWorkflowRunSummary GetWorkflowRunSummary(long workflowRunId);

        /// <summary>
        /// Gets the run summary of a mapping run.
        /// </summary>
        /// <param name="mappingRunId">The mapping run ID.</param>
        QcMappingRunSummary GetMappingRunSummary(long mappingRunId);

        /// <summary>
        /// Gets the workflow run summaries that match the filters.
        /// </summary>
        IEnumerable<QcWorkflowRunSummary> GetWorkflowRunSummaries(QcWorkflowSyncHistoryQueryFilter filters);

        /// <summary>
        /// Gets the mapping run summaries that match the filters.
        /// </summary>
        IEnumerable<QcMappingRunSummary> GetMappingRunSummaries(QcMappingSyncHistoryQueryFilter filters);

        /// <summary>
        /// Gets the step run summaries of a workflow run.
        /// </summary>
        /// <param name="workflowRunId">The workflow run ID.</param>
        IEnumerable<QcWorkflowStepRunSummary> GetWorkflowStepRunSummaries(long workflowRunId);

        /// <summary>
        /// Gets the run details of a workflow step run.
        /// </summary>
        QcWorkflowStepRunDetailsProvider GetWorkflowStepRunDetails(QcWorkflowStepRunSummary runSummary);

        /// <summary>
        /// Gets the run details of a mapping run.
        /// </summary>
        QcMappingRunDetailsProvider GetMappingRunDetails(QcMappingRunSummary runSummary);

        /// <summary>
        /// Gets the step run summaries of a workflow run.
        /// </summary>
        IEnumerable<QcWorkflowStepRunSummary> GetWorkflowStepRunSummaries(QcWorkflowRunSummary runSummary);

        /// <summary>
        /// Gets the operation results that match the filter.
        /// </summary>
        IEnumerable<QcOperationResult> GetOperationResults(QcOperationResultsFilter qcOperationResultsFilter);

        /// <summary>
        /// Gets the operations performed for the target reference attribute values of a root operation.
        /// </summary>
        /// <param name="rootOperation">The root operation.</param>
        /// <param name="attributeName">The reference attribute name.</param>
        /// <param name="filter">An optional filter.</param>
        IEnumerable<QcReferenceAttributeOperation> GetOperationsForTgtReferenceAttributeValues(QcOperation rootOperation, string attributeName, QcEntryFilter filter = null);
    }
}
