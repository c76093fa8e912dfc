using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModelPublic
{
    /// <summary>
    /// Each method passes the call straight to the proxy channel, so service faults reach the
    /// caller unchanged.
    /// </summary>
    public class QCSyncHistoryReaderClient : ClientBase<IQCSyncHistoryReaderContract>, IQCSyncHistoryReaderContract
    {
        public QCSyncHistoryReaderClient() { }

        public QCSyncHistoryReaderClient(string endpointConfigurationName)
            : base(endpointConfigurationName) { }

        public QCSyncHistoryReaderClient(string endpointConfigurationName, string remoteAddress)
            : base(endpointConfigurationName, remoteAddress) { }

        public QCSyncHistoryReaderClient(string endpointConfigurationName, EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress) { }

        public QCSyncHistoryReaderClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress) { }

        public IWorkflowSyncHistoryRun GetWorkflowSyncHistoryRun(long runId)
        {
            return Channel.GetWorkflowSyncHistoryRun(runId);
        }

        public Guid CreateSyncHistoryWorkflowRunsChannel(string workflowName, FilterForRuns filter)
        {
            return Channel.CreateSyncHistoryWorkflowRunsChannel(workflowName, filter);
        }

        public IList<IWorkflowSyncHistoryRun> GetWorkflowSyncHistoryRunsPage(Guid channelId, int pageSize)
        {
            return Channel.GetWorkflowSyncHistoryRunsPage(channelId, pageSize);
        }

        public Guid CreateSyncHistoryWorkflowStepsRunsChannel(long workflowRunId)
        {
            return Channel.CreateSyncHistoryWorkflowStepsRunsChannel(workflowRunId);
        }

        public Guid CreateSyncHistoryWorkflowsStepsRunsChannel(string workflowName, FilterForRuns filter)
        {
            return Channel.CreateSyncHistoryWorkflowsStepsRunsChannel(workflowName, filter);
        }

        public IList<IWorkflowStepSyncHistoryRun> GetWorkflowSyncHistoryStepRunsPage(Guid channelId, int pageSize)
        {
            return Channel.GetWorkflowSyncHistoryStepRunsPage(channelId, pageSize);
        }

        public Guid CreateSyncHistoryWorkflowStepsCountersChannel(long workflowRunId)
        {
            return Channel.CreateSyncHistoryWorkflowStepsCountersChannel(workflowRunId);
        }

        public Guid CreateSyncHistoryWorkflowsStepsCountersChannel(string workflowName, FilterForRuns filter)
        {
            return Channel.CreateSyncHistoryWorkflowsStepsCountersChannel(workflowName, filter);
        }

        public IList<QCSyncHistoryStepCounter> GetWorkflowSyncHistoryStepCountersPage(Guid channelId, int pageSize)
        {
            return Channel.GetWorkflowSyncHistoryStepCountersPage(channelId, pageSize);
        }

        public Guid CreateSyncHistoryWorkflowStepCounterOperationsChannel(QCSyncHistoryStepCounter counter, FilterForOperations filter)
        {
            return Channel.CreateSyncHistoryWorkflowStepCounterOperationsChannel(counter, filter);
        }

        public IList<QCSyncHistoryOperation> GetWorkflowSyncHistoryOperationsPage(Guid channelId, int pageSize)
        {
            return Channel.GetWorkflowSyncHistoryOperationsPage(channelId, pageSize);
        }

        public bool CloseSyncHistoryChannel(Guid channelId)
        {
            return Channel.CloseSyncHistoryChannel(channelId);
        }
    }
}
