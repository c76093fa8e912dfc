/*
 * Reads the sync history of workflow runs: one run by id, the last run by workflow name, finished
 * runs with a filter and unfinished runs without one. Step runs and step counters each come in a
 * per-run form taking a run id and a per-workflow form taking a workflow name and filter.
 */
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.ServiceModelPublic;
using System.Collections.Generic;

namespace Torritix.QuickConnect.Server.SyncHistory
{
    public interface IQCSyncHistoryReader
    {
        IWorkflowSyncHistoryRun GetWorkflowSyncHistoryRun(long runId);

        IEnumerable<IWorkflowSyncHistoryRun> GetFinishedSyncHistoryWorkflowRuns(string workflowName, FilterForRuns filter);

        IEnumerable<IWorkflowSyncHistoryRun> GetNotFinishedSyncHistoryWorkflowRuns(string workflowName);

        IWorkflowSyncHistoryRun GetLastSyncHistoryWorkflowRun(string workflowName);

        IEnumerable<IWorkflowStepSyncHistoryRun> GetSyncHistoryWorkflowStepsRuns(long workflowRunId);

        IEnumerable<IWorkflowStepSyncHistoryRun> GetSyncHistoryWorkflowsStepsRuns(
            string workflowName,
            FilterForRuns filter);

        IEnumerable<QCSyncHistoryStepCounter> GetSyncHistoryWorkflowStepsCounters(long workflowRunId);

        IEnumerable<QCSyncHistoryStepCounter> GetSyncHistoryWorkflowsStepsCounters(
            string workflowName,
            FilterForRuns filter);

        /// <summary>
        /// Drills down from a step counter to its operations, narrowed by an operation filter.
        /// </summary>
        IEnumerable<QCSyncHistoryOperation> GetSyncHistoryWorkflowStepCounterOperations(
            QCSyncHistoryStepCounter counter,
            FilterForOperations filter);
    }
}
