using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Torritix.QuickConnect.ServiceModel.Internal;
using Xunit;
using ErrorStrings = Torritix.QuickConnect.ServerCommon.Properties.ErrorStrings;
using Qc53 = JalneBex.Common.Configuration;
using Service53 = JalneBex.ServiceModel;
using Schedule53 = JalneBex.Scheduling;
using Entry53 = JalneBex.ConnectorModel.SystemEntry;

namespace Torritix.QuickConnect.Tests.OnServer
{
    /// <summary>The server's 5.3 contracts (global::JalneBex.ServiceModel, MainWCFService's QcService53 and the other services' ...53 endpoints) through 031's own clients, as a 5.3 console uses them.</summary>
    [Collection(RunningServer.Name)]
    public class Qc53ServiceTests : IDisposable
    {
        private const string Type = "organizationalRole";
        private readonly RunningServer server;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly string ou, src, dst;

        public Qc53ServiceTests(RunningServer server)
        {
            this.server = server;
            ou = "ou=qc53" + tag + ",dc=example,dc=local";
            src = "ou=src," + ou;
            dst = "ou=dst," + ou;
        }

        public void Dispose() => ServerRunsTests.Ldap("ldapdelete", "-r " + ou);

        private static NetTcpBinding Binding() => new NetTcpBinding { MaxReceivedMessageSize = 20971520, ReaderQuotas = { MaxStringContentLength = 20971520 } };

        private static EndpointAddress Address(string service) =>
            new EndpointAddress(new Uri("net.tcp://localhost:8733/Torritix.QuickConnect.Server/" + service), EndpointIdentity.CreateSpnIdentity(string.Empty));

        /// <summary>The 5.3 client, with the contract's known types handed to the serializer (Mono, as History53; mapping operations travel as IMappingOperation).</summary>
        private static T Svc53<T>(Func<Service53.QcServiceClient, T> call) => RunningServer.Call(() =>
        {
            using (var client = new Service53.QcServiceClient(Binding(), Address("QcService53")))
            {
                KnownTypesSerializerBehavior.Apply(client.Endpoint);
                return call(client);
            }
        });

        private static void Svc53(Action<Service53.QcServiceClient> call) => Svc53(c => { call(c); return 0; });

        /// <summary>The 5.3 sync history client; Mono's WCF needs the contract's known types handed to the serializer (interface-typed results).</summary>
        private static T History53<T>(Func<Service53.QcSyncHistoryClient, T> call) => RunningServer.Call(() =>
        {
            using (var client = new Service53.QcSyncHistoryClient(Binding(), Address("QcSyncHistory53")))
            {
                KnownTypesSerializerBehavior.Apply(client.Endpoint);
                return call(client);
            }
        });

        private static T Call53<TContract, T>(string service, Func<TContract, T> call) => RunningServer.Call(() =>
        {
            using (var factory = new ChannelFactory<TContract>(new NetTcpBinding(), Address(service)))
                return call(factory.CreateChannel());
        });

        [Fact]
        public void A53ClientSavesAConnection_FindsItByNameAndId_ListsIt_AndDeletesIt()
        {
            var connection = new Qc53.Connection { Name = "qc53 connection " + tag, ConnectorId = "H5.NoConnector" };
            connection.ConnectionParameters.Add("server", "dir.example.local");
            connection.ConnectionParameters.Add("password", "pw53", true);
            Svc53(c => c.SaveConnection(connection));

            Svc53(c =>
            {
                var found = c.GetConnectionsByNameFilter("qc53 connection " + tag.Substring(0, 4) + "%").Single(x => x.Id == connection.Id);
                Assert.Equal(new object[] { connection.Name, "H5.NoConnector", "dir.example.local", true },
                    new object[] { found.Name, found.ConnectorId, found.ConnectionParameters["server"].Value, found.ConnectionParameters["password"].IsEncrypted });
                Assert.Contains(c.EnumerateConnections(), x => x.Id == connection.Id);

                c.DeleteConnection(connection.Id);
                Assert.Null(c.GetConnectionById(connection.Id));
            });
        }

        private static Qc53.ValueGenerationRule Attribute(string name)
        {
            var rule = Qc53.ValueGenerationRuleFactory.CreateAttributeValueRule();
            rule.AsAttributeValueRule.SourceAttributeName = name;
            return rule;
        }

        /// <summary>A 5.3 pair of two connections with one types pair mapped by a rule: source cn = target description.</summary>
        private static Qc53.LinkedConnectionsPair Pair(Guid one, Guid two, out Qc53.LinkedObjectTypesPair types)
        {
            var pair = new Qc53.LinkedConnectionsPair(one, two);
            types = pair.LinkedObjectTypePairs.GetExistingOrCreateNewItem(one, two, Type, Type, out _);
            var rule = types.CreateNewMappingRule();
            var condition = types.CreateNewMappingCondition();
            condition.ValueRule[one] = Attribute("cn");
            condition.ValueRule[two] = Attribute("description");
            rule.Add(condition);
            types.MappingRules.Add(rule);
            return pair;
        }

        /// <summary>A 5.3 workflow whose one step provisions the source container's objects (name and description from cn and description) into the target container.</summary>
        private Qc53.Workflow ProvisioningWorkflow(Guid source, Guid target, Qc53.LinkedConnectionsPair pair, Qc53.LinkedObjectTypesPair types)
        {
            var step = new Qc53.WorkflowStep
            {
                Name = "provision", SourceConnectionId = source, TargetConnectionId = target, SourceObjectType = Type, TargetObjectType = Type,
                LinkedConnectionsPairId = pair.Id, LinkedObjectTypesPairId = types.Id, StepSyncSettings = Qc53.SyncSettingsFactory.CreateProvisionSyncSettings(),
            };
            var settings = step.StepSyncSettings.AsProvisionSyncSettings;
            settings.ProvisionFromContainers.Add(new Qc53.ContainerNode(src));
            settings.TargetContainer = new Qc53.ContainerRule(new Qc53.ContainerNode(dst));
            settings.NameGenerationRules.Add(Attribute("cn"));
            settings.InitialPopulationRules.Add(new Qc53.AttributeGenerationRule(Attribute("description"), "description"));
            var workflow = new Qc53.Workflow { Name = "qc53 workflow " + tag };
            workflow.Steps.Add(step);
            return workflow;
        }

        [Fact]
        public void A53WorkflowAndPair_AreSavedScheduledReadBackAndDeleted()
        {
            var pair = Pair(Guid.NewGuid(), Guid.NewGuid(), out var types);
            var workflow = ProvisioningWorkflow(pair.Connection1Id, pair.Connection2Id, pair, types);
            var start = new DateTime(DateTime.Now.Year + 5, 1, 1);
            Svc53(c =>
            {
                c.SaveLinkedConnectionsPair(pair);
                c.SaveWorkflow(workflow);
                c.SaveWorkflowSchedule(new Schedule53.WorkflowScheduleConfiguration(workflow.Id, new Schedule53.ScheduleSettings { IsActive = false, Timetable = new Schedule53.Timetables.DailyTimetable(start, 2) }));
                c.SaveMappingSchedule(new Schedule53.MappingScheduleConfiguration(pair.Id, types.Id, new Schedule53.ScheduleSettings { IsActive = false, Timetable = new Schedule53.Timetables.HourlyTimetable(start, 3, 0) }));
            });

            Svc53(c =>
            {
                var step = c.GetWorkflowsByNameFilter(workflow.Name).Single().Steps.Cast<Qc53.WorkflowStep>().Single();
                var provision = step.StepSyncSettings.AsProvisionSyncSettings;
                Assert.Equal(new[] { "provision", src, dst, "description" },
                    new[] { step.Name, provision.ProvisionFromContainers.Single().ContainerId, provision.TargetContainer.FixedContainer.ContainerId, provision.InitialPopulationRules.Single().TargetAttributeName });
                Assert.Equal(workflow.Name, c.GetWorkflowById(workflow.Id).Name);
                var savedTypes = c.GetLinkedConnectionsPairById(pair.Id).LinkedObjectTypePairs[types.Id];
                Assert.Equal("description", savedTypes.MappingRules.Single().Single().ValueRule[pair.Connection2Id].AsAttributeValueRule.SourceAttributeName);
                Assert.Contains(c.EnumerateLinkedConnectionsPairs(), p => p.Id == pair.Id);

                Assert.Equal(TimeSpan.FromDays(2), ((Schedule53.Timetables.BaseTimetable)c.GetWorkflowSchedule(workflow.Id).Settings.Timetable).Period);
                Assert.Contains(c.GetAllWorkflowSchedules(), s => s.WorkflowId == workflow.Id);
                Assert.Equal(start, ((Schedule53.Timetables.BaseTimetable)c.GetMappingSchedule(pair.Id, types.Id).Settings.Timetable).StartDateTime);
                Assert.Contains(c.GetAllMappingSchedules(), s => s.LinkedObjectTypesPairId == types.Id);
            });

            Svc53(c =>
            {
                c.DeleteWorkflow(workflow.Id);
                c.DeleteLinkedConnectionsPair(pair.Id);
                Assert.Null(c.GetWorkflowById(workflow.Id));
                Assert.Null(c.GetLinkedConnectionsPairById(pair.Id));
            });
        }

        /// <summary>The containers on slapd, the source entries (description = cn), the target entries; two GenericLDAP connections on them, saved; the 5.3 pair saved through the 5.3 client.</summary>
        private Qc53.LinkedConnectionsPair Prepare(string[] sourceNames, string[] targetNames, out Qc53.LinkedObjectTypesPair types)
        {
            string entries = string.Concat(new[] { ou, src, dst }.Select(dn => "dn: " + dn + "\nobjectClass: organizationalUnit\nou: " + dn.Substring(3, dn.IndexOf(',') - 3) + "\n\n"))
                + string.Concat(sourceNames.Select(n => Entry(n, src)).Concat(targetNames.Select(n => Entry(n, dst))));
            ServerRunsTests.Ldap("ldapadd", "", entries);
            var source = ServerRunsTests.Directory("qc53 source " + tag, src);
            var target = ServerRunsTests.Directory("qc53 target " + tag, dst);
            ServerCalls.Qc(server, c => { c.SaveConnection(source); c.SaveConnection(target); return 0; });
            var pair = Pair(source.Id, target.Id, out types);
            Svc53(c => c.SaveLinkedConnectionsPair(pair));
            return pair;
        }

        private static string Entry(string name, string parent) => "dn: cn=" + name + "," + parent + "\nobjectClass: " + Type + "\ncn: " + name + "\ndescription: " + name + "\n\n";

        private static string Search(string dn, string attribute) =>
            ServerRunsTests.Ldap("ldapsearch", "-LLL -s base -b \"" + dn + "\" " + attribute).Split('\n').FirstOrDefault(l => l.StartsWith(attribute + ": "))?.Substring(attribute.Length + 2);

        /// <summary>Commits a run in test mode through the 5.3 client once it has calculated (before, the server refuses: the run is still executing).</summary>
        private static void Commit(Action<Service53.QcServiceClient> commit)
        {
            for (int i = 0; ; i++, Thread.Sleep(500))
            {
                try { Svc53(commit); return; }
                catch (FaultException e) when (i < 240 && e.Message.Contains("xecuting")) { }
            }
        }

        [Fact]
        public void A53WorkflowRunInTestMode_IsCommitted_ReportedToThe53Monitor_AndKeptInThe53SyncHistory()
        {
            var pair = Prepare(new[] { "Alpha" }, new string[0], out var types);
            var workflow = ProvisioningWorkflow(pair.Connection1Id, pair.Connection2Id, pair, types);
            Svc53(c => c.SaveWorkflow(workflow));

            var statuses = new List<global::JalneBex.Execution.Statuses.WorkflowStatus>();
            var committed = new ManualResetEventSlim();
            var callback = new Service53.QcServiceMonitorCallback();
            callback.OnWorkflowStatusChanged += (sender, e) =>
            {
                if (e.Status.WorkflowId != workflow.Id) return;
                lock (statuses) statuses.Add(e.Status);
                if (e.Status.Mode == global::JalneBex.Execution.Statuses.ExecutionMode.ApplyChanges && e.Status.Stage == global::JalneBex.Execution.Statuses.ExecutionStage.Finished) committed.Set();
            };
            var monitor = RunningServer.Call(() =>
            {
                var client = new Service53.QcServiceMonitorClient(new InstanceContext(callback), Binding(), Address("QcServiceMonitor53"));
                client.StartMonitoring();
                return client;
            });
            try
            {
                long run = Svc53(c => c.StartWorkflowRun(workflow.Id, null, false));
                Commit(c => { Assert.Null(Search("cn=Alpha," + dst, "description")); c.CommitWorkflowRun(run); });
                Assert.True(committed.Wait(120000), "the 5.3 monitor reported no committed run: " + string.Join(", ", statuses.Select(s => s.Mode + "/" + s.Stage)));
                Assert.Equal("Alpha", Search("cn=Alpha," + dst, "description"));

                var history = History53(h => Tuple.Create(h.GetWorkflowRun(run), h.GetWorkflowStepRuns(run).Single()));
                Assert.Equal(new object[] { workflow.Id, true, global::JalneBex.SyncHistory.RunStatus.Success },
                    new object[] { history.Item1.WorkflowId, history.Item1.IsFinished, history.Item1.Status });
                var stepRun = history.Item2;
                Assert.Equal(new[] { "provision", "qc53 source " + tag, "qc53 target " + tag },
                    new[] { stepRun.StepConfig.Name, stepRun.SourceConnectionName, stepRun.TargetConnectionName });
                // the step's counters, and the operations behind one of them
                var succeeded = new global::JalneBex.Counters.OperationsCounterDescriptor(global::JalneBex.Counters.QcCounterType.SuccessOperations);
                Assert.Equal(1, stepRun.Counters[succeeded].Value);
                var operation = History53(h => h.GetOperationResults(h.CreateCounterResultsChannel(run, stepRun.StepRunId, succeeded, new Service53.OperationPropertyFilter[0]), 100)).Single().Operation;
                Assert.Equal(new[] { "Alpha", "Alpha" }, new[] { operation.SourceObject.Name, operation.OperationRequest.AsProvisionRequest().Attributes.GetStringValue("description") });
            }
            finally
            {
                // not waited for: under Mono the duplex session's close waits out its timeout for the server's end
                Task.Run(() => monitor.Abort());
            }
        }

        [Fact]
        public void A53MappingRunInTestMode_IsCommitted_KeptInThe53SyncHistory_AndGivesTheMappedObject()
        {
            var pair = Prepare(new[] { "Gamma" }, new[] { "Gamma" }, out var types);
            long run = Svc53(c => c.StartMappingRun(pair.Id, types.Id, false));
            Commit(c => c.CommitMappingRun(run));
            var history = Finished(h => h.GetMappingRun(run));
            Assert.Equal(new object[] { types.Id, global::JalneBex.SyncHistory.RunStatus.Success }, new object[] { history.LinkedObjectTypesPairId, history.Status });
            Assert.Equal("qc53 source " + tag, History53(h => h.GetMappingRunConfiguration(run)).Connection(pair.Connection1Id).Name);

            var gamma = Source("Gamma");
            var mapped = Svc53(c => c.GetMappedObject(pair.Id, types.Id, gamma, pair.Connection1Id));
            Assert.Equal("Gamma", mapped.Attributes.GetStringValue("description"));
        }

        /// <summary>A run as the 5.3 sync history gives it once it has finished.</summary>
        private static T Finished<T>(Func<Service53.QcSyncHistoryClient, T> read) where T : class, global::JalneBex.SyncHistory.ISyncHistoryRun =>
            ServerCalls.Until(() => History53(read), r => r.IsFinished);

        /// <summary>A source entry as a 5.3 console holds it: name, container and unique id (entryUUID).</summary>
        private Entry53 Source(string name)
        {
            var entry = new Entry53 { ObjectType = Type, Name = name, ParentPath = src };
            entry.Attributes.Add("entryUUID", Search("cn=" + name + "," + src, "entryUUID"));
            return entry;
        }

        /// <summary>The results behind a mapping run's counter of one connection, read through the 5.3 sync history.</summary>
        private static IList<T> Results<T>(long run, global::JalneBex.Counters.QcCounterType counter, Guid connection, Func<Service53.QcSyncHistoryClient, Guid, IList<T>> read) =>
            History53(h => read(h, h.CreateCounterResultsChannel(run, new global::JalneBex.Counters.ObjectsCounterDescriptor(counter, connection), new Service53.PropertyFilter[0])));

        [Fact]
        public void OneObjectThroughOneStepOfA53Workflow_IsProvisionedAtOnce()
        {
            var pair = Prepare(new[] { "Delta" }, new string[0], out var types);
            var workflow = ProvisioningWorkflow(pair.Connection1Id, pair.Connection2Id, pair, types);
            Svc53(c => c.SaveWorkflow(workflow));

            var delta = Svc53(c => c.RunWorkflowStepWithObject(workflow.Id, workflow.Steps.Cast<Qc53.WorkflowStep>().Single().Id, Source("Delta")));
            Assert.Equal(new[] { "Delta", dst }, new[] { delta.Name, delta.ParentPath.ToLowerInvariant() });
            Assert.Equal("Delta", Search("cn=Delta," + dst, "description"));
        }

        [Fact]
        public void A53ClientStopsAWorkflowRunAndAMappingRun()
        {
            var pair = Prepare(new[] { "Alpha", "Beta" }, new string[0], out var types);
            var workflow = ProvisioningWorkflow(pair.Connection1Id, pair.Connection2Id, pair, types);
            Svc53(c => c.SaveWorkflow(workflow));

            long run = Svc53(c => { long id = c.StartWorkflowRun(workflow.Id, null, true); c.StopWorkflowRun(id); return id; });
            Assert.StartsWith(ErrorStrings.RunProfileStopped.Split('{')[0], Finished(h => h.GetWorkflowRun(run)).ErrorMessage);
            run = Svc53(c => { long id = c.StartMappingRun(pair.Id, types.Id, true); c.StopMappingRun(id); return id; });
            Assert.StartsWith(ErrorStrings.MappingStopped.Split('{')[0], Finished(h => h.GetMappingRun(run)).ErrorMessage);
        }

        [Fact]
        public void A53UnmappingRun_OnceCommitted_UnmapsWhatAMappingRunMapped()
        {
            var pair = Prepare(new[] { "Gamma" }, new[] { "Gamma" }, out var types);
            long mapping = Svc53(c => c.StartMappingRun(pair.Id, types.Id, true));
            Finished(h => h.GetMappingRun(mapping));
            var gamma = Source("Gamma");
            Assert.NotNull(Svc53(c => c.GetMappedObject(pair.Id, types.Id, gamma, pair.Connection1Id)));

            long run = Svc53(c => c.StartUnmappingRun(pair.Id, types.Id));
            Commit(c => c.CommitMappingRun(run));
            Assert.True(Finished(h => h.GetMappingRun(run)).IsUnmappingRun);
            Assert.Null(Svc53(c => c.GetMappedObject(pair.Id, types.Id, gamma, pair.Connection1Id)));
        }

        [Fact]
        public void A53ClientMapsTwoObjectsByHandInATestModeMappingRun_AndUndoesTheRulesOperation()
        {
            var pair = Prepare(new[] { "Gamma", "Zeta" }, new[] { "Gamma", "Eta" }, out var types);
            Guid one = pair.Connection1Id, two = pair.Connection2Id;
            long run = Svc53(c => c.StartMappingRun(pair.Id, types.Id, false));
            // once calculated: the rule maps Gamma to Gamma and leaves Zeta and Eta
            var objectsToMap = new global::JalneBex.Counters.ObjectsCounterDescriptor(global::JalneBex.Counters.QcCounterType.ObjectsToMap, one);
            for (int i = 0; i < 240 && !History53(h => h.GetMappingRun(run)?.Counters.Any(c => c.Descriptor.Equals(objectsToMap) && c.Value == 1) == true); i++)
                Thread.Sleep(500);
            var toMap = Results(run, global::JalneBex.Counters.QcCounterType.ObjectsToMap, one, (h, cookie) => h.GetMappingOperations(cookie, 10));
            Func<Guid, Entry53> notMapped = id => Results(run, global::JalneBex.Counters.QcCounterType.NotMappedObjects, id, (h, cookie) => h.GetSystemEntries(cookie, 10)).Single();
            var manual = new global::JalneBex.ExecutionStorage.ManualMappingOperation(one, two) { SourceObject = notMapped(one), TargetObject = notMapped(two) };
            Svc53(c => { c.SaveManualMappingOperation(run, manual); c.UndoMappingOperation(run, toMap.Single()); });
            Commit(c => c.CommitMappingRun(run));
            Finished(h => h.GetMappingRun(run));

            Assert.Equal("Eta", Svc53(c => c.GetMappedObject(pair.Id, types.Id, Source("Zeta"), one)).Name);
            Assert.Null(Svc53(c => c.GetMappedObject(pair.Id, types.Id, Source("Gamma"), one)));
        }

        [Fact]
        public void A53ClientClearsTheSyncHistory()
        {
            var workflow = new Qc53.Workflow { Name = "qc53 clear " + tag };
            Svc53(c => c.SaveWorkflow(workflow));
            long run = Svc53(c => c.StartWorkflowRun(workflow.Id, null, true));
            Assert.True(Finished(h => h.GetWorkflowRun(run)).IsFinished);

            History53(h => { h.SaveManualClearSyncHistorySettings(new Qc53.ClearSyncHistorySettings { Type = Qc53.ClearSyncHistorySettingsType.AllRecords }, true); return 0; });
            Assert.True(SpinWait.SpinUntil(() => History53(h => h.GetWorkflowRun(run)) == null, 60000), "the run is still in the sync history");
        }

        [Fact]
        public void The53SettingsOfMailPasswordRulesAndHistoryClearing_AreKept_AndTheLicenceExtensionsAndConnectorCheckAnswer()
        {
            var mail = new Service53.EmailConfig { ConfigName = "qc53 mail " + tag, Config = new Service53.EmailSmtpConfig { SmtpServer = "localhost" } };
            var rule = new Qc53.PasswordSynchronizationRule();
            var start = new DateTime(DateTime.Now.Year + 5, 1, 1);
            Svc53(c =>
            {
                c.SaveMailConfig(mail);
                c.SavePasswordSynchronizationRule(rule);
                // the console changes the scheduled clearing as the server gives it
                var clear = c.GetScheduleClearSyncHistoryConfig();
                clear.ClearSettings.Type = Qc53.ClearSyncHistorySettingsType.OlderThanDays;
                clear.ClearSettings.OlderThanDays = 19;
                clear.ScheduleSettings.Timetable = new Schedule53.Timetables.WeeklyTimetable(start, 1);
                c.SaveScheduleClearSyncHistoryConfig(clear);
            });

            Svc53(c =>
            {
                Assert.Equal("localhost", c.EnumerateMailConfigs().Single(m => m.Id == mail.Id).Config.SmtpServer);
                Assert.True(c.GetPasswordSynchronizationRules().ContainsKey(rule.Id));
                c.DeletePasswordSynchronizationRule(rule.Id);
                Assert.False(c.GetPasswordSynchronizationRules().ContainsKey(rule.Id));
                var saved = c.GetScheduleClearSyncHistoryConfig();
                Assert.Equal(new object[] { 19, start }, new object[] { saved.ClearSettings.OlderThanDays, ((Schedule53.Timetables.BaseTimetable)saved.ScheduleSettings.Timetable).StartDateTime });

                Assert.Contains(c.GetLicenseInformation(), l => l.ConnectorInfo.Id == "GenericLDAPConnector");
                Assert.Contains(c.EnumerateExtensions(), e => e.Name != null);
                Assert.Equal("", c.CheckRemoteConnectorSettings(new Qc53.Connection { ConnectorId = "GenericLDAPConnector" }));
                Assert.Contains("H5.NoConnector", c.CheckRemoteConnectorSettings(new Qc53.Connection { ConnectorId = "H5.NoConnector" }));
            });
            ServerCalls.Qc(server, c => { c.DeleteMailConfig(mail.Id); return 0; });
        }

        [Fact]
        public void TheServersOther53ServicesAnswer53Clients()
        {
            Assert.Equal(server.ConfigurationDb.Database, Call53<Service53.IQcServiceConfiguration, string>("QcServiceConfiguration53", c => c.GetCurrentConfigurationDb().Database));
            Assert.NotNull(Call53<Service53.IQcDataProvider, object>("QcDataProvider53", c => c.GetAllAvailableConnections().ToList()));
        }
    }
}
