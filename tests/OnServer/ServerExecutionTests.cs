using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.ServiceModelPublic;
using Xunit;

namespace Torritix.QuickConnect.Tests.OnServer
{
    /// <summary>Runs on the running server: the execution monitor, the sync history (internal and public readers), the public workflow service, rollback.</summary>
    [Collection(RunningServer.Name)]
    public class ServerExecutionTests
    {
        private readonly RunningServer server;

        public ServerExecutionTests(RunningServer server) { this.server = server; }

        private Workflow SaveWorkflow()
        {
            var workflow = new Workflow { Name = "h1run" + Guid.NewGuid().ToString("N") };
            ServerCalls.Qc(server, c => { c.SaveWorkflow(workflow); return 0; });
            return workflow;
        }

        [Fact]
        public void ARunInTestModeWaitsForItsCommitAndIsReportedToTheMonitorAndKeptInTheSyncHistory()
        {
            var workflow = SaveWorkflow();
            var ready = new ManualResetEventSlim();
            var finished = new ManualResetEventSlim();
            var monitor = RunningServer.Call(() => server.Clients.CreateExecutionMonitor());
            try
            {
                monitor.OnWorkflowStatusChanged += (sender, e) =>
                {
                    if (e.WorkflowId != workflow.Id) return;
                    if (e.ExecutionStatus == QcExecutionStatus.ReadyToCommitChanges) ready.Set();
                    if (e.ExecutionStatus == QcExecutionStatus.Finished) finished.Set();
                };
                long runId = ServerCalls.Qc(server, c => c.StartWorkflowRun(workflow.Id, null, false));
                Assert.True(ready.Wait(60000), "the monitor reported no run ready to commit");
                Assert.False(finished.IsSet);
                ServerCalls.Qc(server, c => { c.CommitWorkflowRun(runId); return 0; });
                Assert.True(finished.Wait(60000), "the monitor reported no finished run");

                var run = RunningServer.Call(() => server.Clients.GetQCSyncHistoryManager().GetWorkflowRunSummary(runId));
                Assert.True(run.IsFinished);
                Assert.Equal(workflow.Name, run.WorkflowName);
                Assert.Contains(RunningServer.Call(() => server.Clients.GetQCSyncHistoryManager().GetWorkflowRunSummaries(null).ToList()), r => r.RunId == runId);
            }
            finally
            {
                // not waited for: under Mono the duplex session's close waits out its timeout (a minute) for the server's end
                Task.Run(() => monitor.Dispose());
            }
        }

        [Fact]
        public void ThePublicServicesStartAWorkflowByNameAndReadItsRuns()
        {
            var workflow = SaveWorkflow();
            long runId = ServerCalls.Channel<IQCWorkflowServiceContract, long>("QCWorkflow", c => c.StartWorkflowRun(workflow.Name));
            for (int i = 0; i < 120 && ServerCalls.Channel<IQCWorkflowServiceContract, string>("QCWorkflow", c => c.GetWorkflowStatus(workflow.Name)) != "Suspended"; i++)
                Thread.Sleep(500);

            var runs = ServerCalls.Channel<IQCSyncHistoryReaderContract, IWorkflowSyncHistoryRun[]>("QCSyncHistoryReader", c =>
            {
                var channel = c.CreateSyncHistoryWorkflowRunsChannel(workflow.Name, new FilterForRuns(5));
                var page = c.GetWorkflowSyncHistoryRunsPage(channel, 10).ToArray();
                Assert.True(c.CloseSyncHistoryChannel(channel));
                return page;
            });
            Assert.Equal(runId, runs.Single().RunId);
            Assert.Equal(workflow.Id, ServerCalls.Channel<IQCSyncHistoryReaderContract, IWorkflowSyncHistoryRun>("QCSyncHistoryReader", c => c.GetWorkflowSyncHistoryRun(runId)).WorkflowId);
            Assert.Equal(workflow.Id, ServerCalls.Channel<IQCConfigurationServiceContract, Workflow>("QCConfiguration", c => c.GetWorkflowsPage(c.CreateWorkflowsChannel(workflow.Name), 10).Single()).Id);
        }

        [Fact]
        public void TheManualClearingOfTheSyncHistoryIsSavedAndRead()
        {
            var settings = new ClearSyncHistorySettings { Type = ClearSyncHistorySettingsType.OlderThanDays, OlderThanDays = 23 };
            var saved = ServerCalls.Channel<IQcSyncHistory, ClearSyncHistorySettings>("QcSyncHistory", c =>
            {
                c.SaveManualClearSyncHistorySettings(settings, false);
                return c.GetManualClearSyncHistorySettings();
            });
            Assert.Equal(23, saved.OlderThanDays);
        }

        [Fact]
        public void ARollbackOfAnOperationWhoseConnectionIsGoneIsRefused()
        {
            var operation = new SyncHistoryOperation { Type = OperationType.Updating, SourceConnectionId = Guid.NewGuid(), TargetConnectionId = Guid.NewGuid() };
            var fault = ServerCalls.Fault(() => ServerCalls.Channel<IQcRollback, int>("QcRollback", c => { c.Rollback(operation); return 0; }));
            Assert.Equal(Torritix.QuickConnect.ServerCommon.Properties.ErrorStrings.CanNotObtainSourceConnection, fault.Message);
        }
    }
}
