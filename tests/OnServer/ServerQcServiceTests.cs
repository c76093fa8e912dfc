using System;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Torritix.QuickConnect.ServiceModel.Internal;
using Xunit;

namespace Torritix.QuickConnect.Tests.OnServer
{
    /// <summary>Calls to the running server: the project's clients, and channels on the contracts that have none.</summary>
    internal static class ServerCalls
    {
        internal const string Services = "net.tcp://localhost:8733/Torritix.QuickConnect.Server/";
        internal const string HostConfiguration = "net.tcp://localhost/Torritix.QuickConnect.Server/QcServiceHostConfiguration";

        internal static T Qc<T>(RunningServer server, Func<IQcService, T> call) =>
            RunningServer.Call(() => { using (var client = server.Clients.CreateQcServiceClient()) return call(client.Client); });

        internal static T Channel<TContract, T>(string address, Func<TContract, T> call) => RunningServer.Call(() =>
        {
            var factory = new ChannelFactory<TContract>(new NetTcpBinding { MaxReceivedMessageSize = 20971520 }, address.Contains("://") ? address : Services + address);
            KnownTypesSerializerBehavior.Apply(factory.Endpoint);
            try { return call(factory.CreateChannel()); }
            finally { factory.Abort(); }
        });

        /// <summary>A service error reaches the client as a fault at once (not after the binding's 24-hour timeout).</summary>
        internal static FaultException Fault(Action call)
        {
            var task = Task.Run(() => Assert.ThrowsAny<FaultException>(() => RunningServer.Call(call)));
            Assert.True(task.Wait(30000), "no fault within 30 s");
            return task.Result;
        }

        /// <summary>Waits up to two minutes for a workflow run to finish; it must have succeeded.</summary>
        internal static Torritix.QuickConnect.ServiceModel.QcWorkflowRunSummary Finished(RunningServer server, long run) =>
            Succeeded(() => server.Clients.GetQCSyncHistoryManager().GetWorkflowRunSummary(run), s => s.IsFinished, s => s.Status, s => s.ErrorMessage);

        /// <summary>Waits up to two minutes for a mapping run to finish; it must have succeeded.</summary>
        internal static Torritix.QuickConnect.ServiceModel.QcMappingRunSummary MappingFinished(RunningServer server, long run) =>
            Succeeded(() => server.Clients.GetQCSyncHistoryManager().GetMappingRunSummary(run), s => s.IsFinished, s => s.Status, s => s.ErrorMessage);

        /// <summary>Reads a run (read makes its own calls) every half second, up to two minutes, until it has finished; the last read.</summary>
        internal static T Until<T>(Func<T> read, Func<T, bool> finished) where T : class
        {
            T run = null;
            for (int i = 0; i < 240 && (run == null || !finished(run)); i++, Thread.Sleep(500))
                run = read();
            return run;
        }

        private static T Succeeded<T>(Func<T> read, Func<T, bool> finished, Func<T, Torritix.QuickConnect.ServiceModel.QcRunStatus> status, Func<T, string> error) where T : class
        {
            T summary = Until(() => RunningServer.Call(read), finished);
            Assert.True(status(summary) == Torritix.QuickConnect.ServiceModel.QcRunStatus.Success, status(summary) + " " + error(summary));
            return summary;
        }
    }

    /// <summary>The main service's configuration jobs (IQcService) on the running server.</summary>
    [Collection(RunningServer.Name)]
    public class ServerQcServiceTests
    {
        private readonly RunningServer server;

        public ServerQcServiceTests(RunningServer server) { this.server = server; }

        [Fact]
        public void AWorkflowIsSavedFoundByNameAndDeleted()
        {
            var workflow = new Workflow { Name = "h1wf" + Guid.NewGuid().ToString("N") };
            ServerCalls.Qc(server, c => { c.SaveWorkflow(workflow); return 0; });
            Assert.Equal(workflow.Name, ServerCalls.Qc(server, c => c.GetWorkflowById(workflow.Id)).Name);
            Assert.Equal(workflow.Id, ServerCalls.Qc(server, c => c.GetWorkflowsByNameFilter(workflow.Name.Substring(0, 10) + "%")).Single().Id);

            ServerCalls.Qc(server, c => { c.DeleteWorkflow(workflow.Id); return 0; });
            Assert.Null(ServerCalls.Qc(server, c => c.GetWorkflowById(workflow.Id)));
            Assert.DoesNotContain(ServerCalls.Qc(server, c => c.EnumerateWorkflows()), w => w.Id == workflow.Id);
        }

        [Fact]
        public void SchedulesOfAWorkflowAndOfAMappingAreSavedAndRead()
        {
            var workflow = new Workflow { Name = "h1sched" };
            var pair = new LinkedConnectionsPair(Guid.NewGuid(), Guid.NewGuid());
            var start = new DateTime(DateTime.Now.Year + 5, 1, 1);
            ServerCalls.Qc(server, c =>
            {
                c.SaveWorkflow(workflow);
                c.SaveWorkflowSchedule(new WorkflowScheduleConfiguration(workflow.Id, new ScheduleSettings { IsActive = false, Timetable = new DailyTimetable(start, 2) }));
                c.SaveLinkedConnectionsPair(pair);
                c.SaveMappingSchedule(new MappingScheduleConfiguration(pair.Id, pair.Id, new ScheduleSettings { IsActive = false, Timetable = new HourlyTimetable(start, 3, 0) }));
                return 0;
            });

            var workflowSchedule = ServerCalls.Qc(server, c => c.GetWorkflowSchedule(workflow.Id));
            Assert.Equal(TimeSpan.FromDays(2), ((DailyTimetable)workflowSchedule.Settings.Timetable).Period);
            Assert.Contains(ServerCalls.Qc(server, c => c.GetAllWorkflowSchedules()), s => s.WorkflowId == workflow.Id);
            var mappingSchedule = ServerCalls.Qc(server, c => c.GetMappingSchedule(pair.Id, pair.Id));
            Assert.Equal(start, ((HourlyTimetable)mappingSchedule.Settings.Timetable).StartDateTime);
            Assert.Contains(ServerCalls.Qc(server, c => c.GetAllMappingSchedules()), s => s.LinkedConnectionsPairId == pair.Id);
            ServerCalls.Qc(server, c => { c.DeleteLinkedConnectionsPair(pair.Id); c.DeleteWorkflow(workflow.Id); return 0; });
        }

        [Fact]
        public void AMailConfigIsSavedWithItsPasswordEncryptedAndDeleted()
        {
            var mail = new EmailConfig { ConfigName = "h1mail", Config = new EmailSmtpConfig { SmtpServer = "localhost", UserName = "u", UserPassword = new SecureParameter { Value = "secret" } } };
            ServerCalls.Qc(server, c => { c.SaveMailConfig(mail); return 0; });

            var saved = (EmailSmtpConfig)ServerCalls.Qc(server, c => c.EnumerateMailConfigs()).Single(m => m.Id == mail.Id).Config;
            Assert.Equal("localhost", saved.SmtpServer);
            Assert.True(saved.UserPassword.IsEncrypted);

            ServerCalls.Qc(server, c => { c.DeleteMailConfig(mail.Id); return 0; });
            Assert.DoesNotContain(ServerCalls.Qc(server, c => c.EnumerateMailConfigs()), m => m.Id == mail.Id);
        }

        [Fact]
        public void APasswordSynchronizationRuleIsSavedAndDeleted()
        {
            var rule = new PasswordSynchronizationRule();
            ServerCalls.Qc(server, c => { c.SavePasswordSynchronizationRule(rule); return 0; });
            Assert.True(ServerCalls.Qc(server, c => c.GetPasswordSynchronizationRules()).ContainsKey(rule.Id));

            ServerCalls.Qc(server, c => { c.DeletePasswordSynchronizationRule(rule.Id); return 0; });
            Assert.False(ServerCalls.Qc(server, c => c.GetPasswordSynchronizationRules()).ContainsKey(rule.Id));
        }

        [Fact]
        public void TheScheduledClearingOfTheSyncHistoryIsSavedAndRead()
        {
            // the settings as the server gives them, changed (as the console does: there is one scheduled clearing)
            var settings = ServerCalls.Qc(server, c => c.GetScheduleClearSyncHistoryConfig()).ClearSettings;
            settings.OlderThanDays = 17;
            var timetable = new WeeklyTimetable(new DateTime(DateTime.Now.Year + 5, 1, 1), 1);
            ServerCalls.Qc(server, c => { c.SaveScheduleClearSyncHistoryConfig(new ClearSyncHistoryConfiguration(new ScheduleSettings { IsActive = false, Timetable = timetable }, settings)); return 0; });

            var saved = ServerCalls.Qc(server, c => c.GetScheduleClearSyncHistoryConfig());
            Assert.Equal(17, saved.ClearSettings.OlderThanDays);
            Assert.Equal(timetable.StartDateTime, ((BaseTimetable)saved.ScheduleSettings.Timetable).StartDateTime);
        }

        [Fact]
        public void TheLicenceInformationNamesEveryConnectorWithTheObjectsOfItsConnections()
        {
            var connectors = ServerCalls.Qc(server, c => c.EnumerateConnectors());
            var licences = ServerCalls.Qc(server, c => c.GetLicenseInformation().ToList());
            Assert.NotEmpty(connectors);
            Assert.All(connectors, c => Assert.Contains(licences, l => l.ConnectorInfo.Id == c.Id && l.ImportedObjects != null));
            Assert.Contains(ServerCalls.Qc(server, c => c.EnumerateExtensions()), e => e.Name != null);
        }

        [Fact]
        public void AServiceErrorComesBackAsAFaultAtOnce()
        {
            var id = Guid.NewGuid();
            Assert.Contains(id.ToString(), ServerCalls.Fault(() => ServerCalls.Qc(server, c => c.StartWorkflowRun(id, null, false))).Message);
        }
    }
}
