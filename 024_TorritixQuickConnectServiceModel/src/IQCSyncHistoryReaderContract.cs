/*
 * Exposes synchronization history at four levels: workflow runs, step runs, step counters, and the
 * operations behind one counter. Each level opens a channel that returns a Guid, is paged with the
 * matching Get...Page call, and is released with CloseSyncHistoryChannel. A counter read at one
 * level becomes the input that opens the operations channel, so callers walk down from runs to
 * operations.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModelPublic
{
    /// <summary>
    /// Several operations declare interface return types, and these attributes let the serializer
    /// accept the listed concrete classes in their place.
    /// </summary>
    [ServiceContract(Namespace = "Torritix.QuickConnect.ServiceModelPublic.IQCSyncHistoryReaderContract", SessionMode = SessionMode.Required)]
    [ServiceKnownType(typeof(FilterForRuns))]
    [ServiceKnownType(typeof(WorkflowStepSyncHistoryRun))]
    [ServiceKnownType(typeof(WorkflowSyncHistoryRun))]
    [ServiceKnownType(typeof(MappingSyncHistoryRun))]
    public interface IQCSyncHistoryReaderContract
    {
        /// <summary>
        /// Fetches a single run directly by its id, with no channel.
        /// </summary>
        [OperationContract]
        IWorkflowSyncHistoryRun GetWorkflowSyncHistoryRun(long runId);

        // Operation for getting synchronization history runs for the workflow
        [OperationContract]
        Guid CreateSyncHistoryWorkflowRunsChannel(string workflowName, FilterForRuns filter);
        [OperationContract]
        IList<IWorkflowSyncHistoryRun> GetWorkflowSyncHistoryRunsPage(Guid channelId, int pageSize);


        // Operation for getting synchronization step history runs based on filter
        [OperationContract]
        Guid CreateSyncHistoryWorkflowStepsRunsChannel(long workflowRunId);
        /// <summary>
        /// Selects steps by workflow name and run filter, whereas the method above selects the
        /// steps of one run id.
        /// </summary>
        [OperationContract]
        Guid CreateSyncHistoryWorkflowsStepsRunsChannel(string workflowName, FilterForRuns filter);        
        [OperationContract]
        IList<IWorkflowStepSyncHistoryRun> GetWorkflowSyncHistoryStepRunsPage(Guid channelId, int pageSize);

        // Operation for getting synchronization workflow counters results
        [OperationContract]
        Guid CreateSyncHistoryWorkflowStepsCountersChannel(long workflowRunId);
        [OperationContract]
        Guid CreateSyncHistoryWorkflowsStepsCountersChannel(string workflowName, FilterForRuns filter);
        [OperationContract]
        IList<QCSyncHistoryStepCounter> GetWorkflowSyncHistoryStepCountersPage(Guid channelId, int pageSize);

        // Operation for getting synchronization workflow counter operations
        [OperationContract]
        Guid CreateSyncHistoryWorkflowStepCounterOperationsChannel(QCSyncHistoryStepCounter counter, FilterForOperations filter);
        [OperationContract]
        IList<QCSyncHistoryOperation> GetWorkflowSyncHistoryOperationsPage(Guid channelId, int pageSize);

        [OperationContract]
        bool CloseSyncHistoryChannel(Guid channelId);
        

    }
}
