/*
 * Exposes stored sync history (workflow runs, step runs, step counters and counter operations) to
 * clients as server-side channels that are read page by page. Each Create method asks
 * Managers.QcSyncHistoryReader for the matching records and registers the result with
 * ChannelManager, which returns a Guid identifying the channel. The client then calls the
 * Get...Page method for the same item type with that Guid until it has what it needs, and finally
 * calls CloseSyncHistoryChannel to dispose the channel. GetWorkflowSyncHistoryRun is the one
 * method that returns a single run directly, without a channel.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModelPublic;
using Torritix.QuickConnect.ServiceModel.Internal;
using System.ServiceModel;
using NLog;

namespace Torritix.QuickConnect.Server
{
    /// <summary>
    /// PerSession with Single concurrency gives each client session its own service instance and
    /// handles that session's calls one at a time.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Single)]
    class QCSyncHistoryReaderService : ChannelBasedService, IQCSyncHistoryReaderContract
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public Guid CreateSyncHistoryWorkflowRunsChannel(string workflowName, FilterForRuns filter)
        {
            // The "{" and "}" debug lines mark entry and exit, and the finally block writes the
            // exit line even when channel creation throws.
            log.Debug("{");
            try
            {
                // The guard skips formatting every filter field when debug logging is off; filter
                // must be non-null regardless, because filter.LastN is read below.
                if (log.IsDebugEnabled)
                {
                    log.Debug("workflowName: {0}", workflowName);
                    log.Debug("[filter] LastN={0}, StartedAfter={1} StartedBefore={2} EndedAfter={3} EndedBefore={4}", filter.LastN, filter.StartedAfter, filter.StartedBefore, filter.EndedAfter, filter.EndedBefore);
                }
                // The returned Guid is the only handle to these runs; pass it to
                // GetWorkflowSyncHistoryRunsPage to read them and to CloseSyncHistoryChannel to
                // release them.
                return ChannelManager.CreateChannel<IWorkflowSyncHistoryRun>(
                    Managers.QcSyncHistoryReader.GetFinishedSyncHistoryWorkflowRuns(workflowName, filter), filter.LastN);
            }
            finally
            {
                log.Debug("}");
            }
        }

        public Guid CreateSyncHistoryWorkflowStepsRunsChannel(long workflowRunId)
        {
            // A single run has no filter, so a fixed 100 is passed where the filtered variants
            // pass filter.LastN.
            return ChannelManager.CreateChannel<IWorkflowStepSyncHistoryRun>(
                Managers.QcSyncHistoryReader.GetSyncHistoryWorkflowStepsRuns(workflowRunId), 100);
        }

        public Guid CreateSyncHistoryWorkflowsStepsRunsChannel(string workflowName, FilterForRuns filter)
        {
            return ChannelManager.CreateChannel<IWorkflowStepSyncHistoryRun>(
                Managers.QcSyncHistoryReader.GetSyncHistoryWorkflowsStepsRuns(workflowName, filter), filter.LastN);
        }

        public Guid CreateSyncHistoryWorkflowStepsCountersChannel(long workflowRunId)
        {
            return ChannelManager.CreateChannel<QCSyncHistoryStepCounter>(
                Managers.QcSyncHistoryReader.GetSyncHistoryWorkflowStepsCounters(workflowRunId), 100);
        }

        public Guid CreateSyncHistoryWorkflowsStepsCountersChannel(string workflowName, FilterForRuns filter)
        {
            return ChannelManager.CreateChannel<QCSyncHistoryStepCounter>(
                Managers.QcSyncHistoryReader.GetSyncHistoryWorkflowsStepsCounters(workflowName, filter), filter.LastN);
        }

        public Guid CreateSyncHistoryWorkflowStepCounterOperationsChannel(QCSyncHistoryStepCounter counter, FilterForOperations filter)
        {
            // The counter identifies which operations to read, and filter.NumberOfObjects takes
            // the place that filter.LastN has in the run and step channels.
            return ChannelManager.CreateChannel<QCSyncHistoryOperation>(
                Managers.QcSyncHistoryReader.GetSyncHistoryWorkflowStepCounterOperations(counter, filter), filter.NumberOfObjects);
        }

        public IWorkflowSyncHistoryRun GetWorkflowSyncHistoryRun(long runId)
        {
            return Managers.QcSyncHistoryReader.GetWorkflowSyncHistoryRun(runId);
        }

        public IList<IWorkflowSyncHistoryRun> GetWorkflowSyncHistoryRunsPage(Guid channelId, int pageSize)
        {
            // The type argument must match the one the channel was created with, so each item type
            // has its own page method.
            return ChannelManager.GetNextItems<IWorkflowSyncHistoryRun>(channelId, pageSize);
        }

        public IList<IWorkflowStepSyncHistoryRun> GetWorkflowSyncHistoryStepRunsPage(Guid channelId, int pageSize)
        {
            return ChannelManager.GetNextItems<IWorkflowStepSyncHistoryRun>(channelId, pageSize);
        }

        public IList<QCSyncHistoryStepCounter> GetWorkflowSyncHistoryStepCountersPage(Guid channelId, int pageSize)
        {
            return ChannelManager.GetNextItems<QCSyncHistoryStepCounter>(channelId, pageSize);
        }

        public IList<QCSyncHistoryOperation> GetWorkflowSyncHistoryOperationsPage(Guid channelId, int pageSize)
        {
            return ChannelManager.GetNextItems<QCSyncHistoryOperation>(channelId, pageSize);
        }

        public bool CloseSyncHistoryChannel(Guid channelId)
        {
            // Returns ChannelManager's result directly; the Guid should not be paged after this
            // call.
            return ChannelManager.DisposeChannel(channelId);
        }

    }
}
