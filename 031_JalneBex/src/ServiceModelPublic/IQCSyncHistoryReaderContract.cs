/*
 * Declares a session-based WCF contract for reading workflow sync history by workflow name: one
 * run by id, or runs, step runs, step counters and counter operations through Guid channel ids
 * read page by page and closed with CloseSyncHistoryChannel. A step counter from a page can be fed
 * back into CreateSyncHistoryWorkflowStepCounterOperationsChannel, giving a path from runs down to
 * single operations.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using JalneBex.SyncHistory;

namespace JalneBex.ServiceModelPublic
{
    /// <summary>
    /// The run classes are known types because the methods declare only the interfaces
    /// IWorkflowSyncHistoryRun and IWorkflowStepSyncHistoryRun.
    /// </summary>
    [ServiceKnownType(typeof(WorkflowSyncHistoryRun))]
    [ServiceKnownType(typeof(FilterForRuns))]
    [ServiceKnownType(typeof(WorkflowStepSyncHistoryRun))]
    [ServiceKnownType(typeof(MappingSyncHistoryRun))]
    [ServiceContract(Namespace = "JalneBex.ServiceModelPublic.IQCSyncHistoryReaderContract",
                     SessionMode = SessionMode.Required)]
    public interface IQCSyncHistoryReaderContract
    {
        [OperationContract]
        IWorkflowSyncHistoryRun GetWorkflowSyncHistoryRun(long runId);

        [OperationContract]
        Guid CreateSyncHistoryWorkflowRunsChannel(string workflowName, FilterForRuns filter);

        [OperationContract]
        IList< IWorkflowSyncHistoryRun > GetWorkflowSyncHistoryRunsPage(Guid channelId, int pageSize);

        /// <summary>
        /// One form takes a single run id, the other a workflow name and run filter; both give
        /// channels read with GetWorkflowSyncHistoryStepRunsPage.
        /// </summary>
        [OperationContract]
        Guid CreateSyncHistoryWorkflowStepsRunsChannel(long workflowRunId);

        [OperationContract]
        Guid CreateSyncHistoryWorkflowsStepsRunsChannel(string workflowName, FilterForRuns filter);

        [OperationContract]
        IList< IWorkflowStepSyncHistoryRun > GetWorkflowSyncHistoryStepRunsPage(Guid channelId, int pageSize);


        [OperationContract]
        Guid CreateSyncHistoryWorkflowStepsCountersChannel(long workflowRunId);

        [OperationContract]
        Guid CreateSyncHistoryWorkflowsStepsCountersChannel(string workflowName, FilterForRuns filter);

        [OperationContract]
        IList<QCSyncHistoryStepCounter> GetWorkflowSyncHistoryStepCountersPage(Guid channelId, int pageSize);

        [OperationContract]
        Guid CreateSyncHistoryWorkflowStepCounterOperationsChannel(QCSyncHistoryStepCounter counter, FilterForOperations filter);

        [OperationContract]
        IList<QCSyncHistoryOperation> GetWorkflowSyncHistoryOperationsPage(Guid channelId, int pageSize);

        [OperationContract]
        bool CloseSyncHistoryChannel(Guid channelId);
    }
}
