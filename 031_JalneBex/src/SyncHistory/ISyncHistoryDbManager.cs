/*
 * Declares the storage contract for sync history, covering workflow runs, the step runs under
 * them, standalone mapping runs and the operation results those runs record. Each create method
 * returns a long id, which the get, update and save calls then take back. A step run is addressed
 * by its workflow run id together with its own step run id, while a mapping run has a single id.
 * Operation queries take filter arrays and a topNumber, and the clear methods remove history
 * either wholesale, from a start date, or for old unfinished runs.
 */
using System;
using System.Collections.Generic;
using JalneBex.ServiceModelPublic;
using JalneBex.Common.Configuration;
using JalneBex.Counters;
using JalneBex.Common.Operations;
using JalneBex.Common.Schema;
using JalneBex.ConnectorModel;
using JalneBex.ServiceModel;

namespace JalneBex.SyncHistory
{
    public interface ISyncHistoryDbManager
    {
        /// <summary>
        /// The workflow definition is stored with the run, and GetWorkflowRunConfiguration returns
        /// that Workflow for the same run id.
        /// </summary>
        long CreateWorkflowRun(IWorkflowSyncHistoryRun run, Workflow workflow);
        long CreateWorkflowStepRun(IWorkflowStepSyncHistoryRun run);
        /// <summary>
        /// This overload stores the run configuration at creation; the other overload leaves it to
        /// the UpdateWorkflowStepRun overload that takes an IWorkflowStepRunConfiguration.
        /// </summary>
        long CreateWorkflowStepRun(IWorkflowStepSyncHistoryRun run, IWorkflowStepRunConfiguration runConfiguration);

        long CreateMappingRun(IMappingSyncHistoryRun run);
        long CreateMappingRun(IMappingSyncHistoryRun run, IMappingRunConfiguration runConfiguration);

        IWorkflowSyncHistoryRun GetWorkflowRun(long runId);
        /// <summary>
        /// Step runs are looked up by the pair of ids, not by stepRunId alone.
        /// </summary>
        IWorkflowStepSyncHistoryRun GetWorkflowStepRun(long workflowRunId, long stepRunId);
        IMappingSyncHistoryRun GetMappingRun(long runId);

        IEnumerable<IWorkflowSyncHistoryRun> GetWorkflowRuns(string workflowName);
        IEnumerable<IWorkflowSyncHistoryRun> GetNotFinishedWorkflowRuns();
        IEnumerable<IWorkflowSyncHistoryRun> GetNotFinishedWorkflowRuns(string workflowName);
        IEnumerable<IWorkflowSyncHistoryRun> GetFinishedWorkflowRuns();
        IEnumerable<IWorkflowSyncHistoryRun> GetFinishedWorkflowRuns(string workflowName, FilterForRuns filterForRuns);

        IEnumerable<IWorkflowStepSyncHistoryRun> GetWorkflowStepRuns(long workflowRunId);
        IEnumerable<IWorkflowStepSyncHistoryRun> GetWorkflowStepRuns(long workflowRunId, FilterForRuns filterForRuns);
        /// <summary>
        /// This overload selects step runs by workflow name rather than by one workflow run id.
        /// </summary>
        IEnumerable<IWorkflowStepSyncHistoryRun> GetWorkflowStepRuns(string workflowName, FilterForRuns filterForRuns);

        IEnumerable<IMappingSyncHistoryRun> GetFinishedMappingRuns();

        Workflow GetWorkflowRunConfiguration(long runId);
        IWorkflowStepRunConfiguration GetWorkflowStepRunConfiguration(long workflowRunId, long stepRunId);
        IMappingRunConfiguration GetMappingRunConfiguration(long runId);


        /// <summary>
        /// IWorkflowSyncHistoryRun has no counter collection, so whether errors were counted is
        /// passed in as a flag here.
        /// </summary>
        void UpdateWorkflowRun(long runId, DateTime endTime, string errorMessage, bool hasErrorCounters);
        void UpdateWorkflowStepRun(long workflowRunId, long stepRunId, IWorkflowStepRunConfiguration runConfiguration);
        void UpdateWorkflowStepRun(long workflowRunId, long stepRunId, QcCounterCollection counters);
        /// <summary>
        /// Only this overload and its mapping counterpart record an end time, together with an
        /// error message and counters.
        /// </summary>
        void UpdateWorkflowStepRun(long workflowRunId, long stepRunId, DateTime endTime, string errorMessage, QcCounterCollection counters);

        void UpdateMappingRun(long runId, IMappingRunConfiguration runConfiguration);
        void UpdateMappingRun(long runId, QcCounterCollection counters);
        void UpdateMappingRun(long runId, DateTime endTime, string errorMessage, QcCounterCollection counters);


        // Operations
        long SaveOperationResult(long workflowRunId, long stepRunId, IOperationResult<IOperation> opResult);
        /// <summary>
        /// The operationId is the id returned by SaveOperationResult, and
        /// GetReferenceOperationValues reads the values back using that same id and attribute name.
        /// </summary>
        void SaveReferenceOperationValues(long operationId, string refAttrName, IEnumerable<IRefAttributeOperationValue> values);

        long SaveMappingOperationResult(long workflowRunId, long stepRunId, IOperationResult<IMappingOperation> opResult);
        /// <summary>
        /// A mapping operation result can belong either to a workflow step run or to a standalone
        /// mapping run, which is why there are two overloads.
        /// </summary>
        long SaveMappingOperationResult(long mappingRunId, IOperationResult<IMappingOperation> opResult);

        /// <summary>
        /// Success, failure and creation-error results are separate queries over the same pair of
        /// step run ids.
        /// </summary>
        IEnumerable<IOperationResult<IOperation>> GetSuccessOperationResults(long workflowRunId, long stepRunId, OperationPropertyFilter[] filters, int topNumber);
        IEnumerable<IOperationResult<IOperation>> GetFailedOperationResults(long workflowRunId, long stepRunId, OperationPropertyFilter[] filters, int topNumber);
        IEnumerable<IOperationResult<IOperation>> GetOperationCreationErrors(long workflowRunId, long stepRunId, OperationPropertyFilter[] filters, int topNumber);
        /// <summary>
        /// These queries select by connection, object type and a fromDate to toDate window instead
        /// of by run.
        /// </summary>
        IEnumerable<IOperationResult<IOperation>> GetOperationResultsBySourceConnectionId(Guid connectionId, string objectType, DateTime fromDate, DateTime toDate, OperationPropertyFilter[] filters, int topNumber);
        IEnumerable<IOperationResult<IOperation>> GetOperationResultsByTargetConnectionId(Guid connectionId, string objectType, DateTime fromDate, DateTime toDate, OperationPropertyFilter[] filters, int topNumber);

        /// <summary>
        /// Mapping queries take PropertyFilter where workflow operation queries take
        /// OperationPropertyFilter.
        /// </summary>
        IEnumerable<IOperationResult<IMappingOperation>> GetMappingOperationResults(long workflowRunId, long stepRunId, PropertyFilter[] filters, Guid filteredConnectionId, int topNumber);
        IEnumerable<IOperationResult<IMappingOperation>> GetMappingOperationResults(long mappingRunId, PropertyFilter[] filters, Guid filteredConnectionId, int topNumber);
        IEnumerable<IOperationResult<IMappingOperation>> GetUnmappingOperationResults(long mappingRunId, PropertyFilter[] filters, Guid filteredConnectionId, int topNumber);

        IEnumerable<IRefAttributeOperationValue> GetReferenceOperationValues(long operationId, string refAttrName, PropertyFilter[] filters, int topNumber);


        void ClearHistory();
        void ClearHistory(DateTime clearStartDate);
        void ClearOldNotFinishedRuns(int keepDays);
    }

}
