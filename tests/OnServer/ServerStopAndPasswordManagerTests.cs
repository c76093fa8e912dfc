using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.Tests.LdapConnectors;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Xunit;
using Ad = Torritix.QuickConnect.Tests.AdConnectors.Ldap;
using ErrorStrings = Torritix.QuickConnect.ServerCommon.Properties.ErrorStrings;
using IQcService = Torritix.QuickConnect.ServiceModel.Internal.IQcService;

namespace Torritix.QuickConnect.Tests.OnServer
{
    /// <summary>Runs stopped, and the password manager on the object mapped to an AD user; on slapd.</summary>
    [Collection(RunningServer.Name)]
    public class ServerStopAndPasswordManagerTests : IDisposable
    {
        private const string Type = "organizationalRole";
        private readonly RunningServer server;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 8), ou, src, dst;
        private readonly Connection source, target, ad;
        private readonly LinkedConnectionsPair pair, users;
        private readonly Workflow workflow;

        public ServerStopAndPasswordManagerTests(RunningServer server)
        {
            this.server = server;
            ou = "ou=stop" + tag + ",dc=example,dc=local";
            (src, dst) = ("ou=src," + ou, "ou=dst," + ou);
            source = Directory("stop source " + tag, src);
            target = Directory("stop target " + tag, dst);
            ad = Directory("pw source " + tag, null, "bindOptions", "DomainController", "domainController", Ad.Server, "use-service-account", "false", "ssl-options", "None");
            pair = new LinkedConnectionsPair(source.Id, target.Id);
            users = new LinkedConnectionsPair(ad.Id, target.Id);
            workflow = new Workflow { Name = "stop workflow " + tag };
            // objects enough that a run still goes when the stop arrives
            Add(string.Concat(new[] { ou, src, dst }.Select(dn => "dn: " + dn + "\nobjectClass: organizationalUnit\nou: " + dn.Substring(3, dn.IndexOf(',') - 3) + "\n\n"))
                + string.Concat(Enumerable.Range(0, 100).Select(i => "dn: cn=s" + i + "," + src + "\nobjectClass: " + Type + "\ncn: s" + i + "\n\n")));
        }

        public void Dispose()
        {
            Qc(c => { c.DeleteWorkflow(workflow.Id); c.DeleteLinkedConnectionsPair(pair.Id); c.DeleteLinkedConnectionsPair(users.Id); new[] { source, target, ad }.ToList().ForEach(x => c.DeleteConnection(x.Id)); return 0; });
            Ad.Remove(ou);
        }

        private static Connection Directory(string name, string scope, params string[] ad)
        {
            var connection = Ad.Connection((ad.Length > 0 ? ad : new[] { "server", Ad.Server, "bind-type", "BindWithCredentials" }).Concat(new[] { "user", Ad.Admin, "password", Ad.Secret }).ToArray());
            (connection.Name, connection.ConnectorId) = (name, ad.Length > 0 ? "AdConnector" : "GenericLDAPConnector");
            connection.UniqueIdAttributes.Add(ad.Length > 0 ? "objectGUID" : "entryUUID");
            if (scope != null) connection.Scope.Add(new ScopeNode(new ContainerNode(scope)));
            return connection;
        }

        private static void Add(string ldif)
        {
            using (var process = Process.Start(new ProcessStartInfo("ldapadd", "-x -H ldap://127.0.0.1 -D " + Ad.Admin + " -w " + Ad.Secret) { UseShellExecute = false, RedirectStandardInput = true }))
            {
                process.StandardInput.Write(ldif);
                process.StandardInput.Close();
                process.WaitForExit();
            }
        }

        private static ValueGenerationRule Attribute(string name)
        {
            var rule = ValueGenerationRuleFactory.CreateAttributeValueRule();
            rule.AsAttributeValueRule.SourceAttributeName = name;
            return rule;
        }

        private static LinkedObjectTypesPair MapBy(LinkedConnectionsPair connections, string type1, string type2, string attribute)
        {
            var types = connections.LinkedObjectTypePairs.GetExistingOrCreateNewItem(connections.Connection1Id, connections.Connection2Id, type1, type2, out _);
            var condition = types.CreateNewMappingCondition();
            condition.ValueRule[types.Connection1Id] = condition.ValueRule[types.Connection2Id] = Attribute(attribute);
            types.MappingRules.Add(types.CreateNewMappingRule());
            types.MappingRules.Last().Add(condition);
            return types;
        }

        private T Finished<T>(Func<IQcSyncHistoryManager, T> read, Func<T, bool> isFinished) where T : class =>
            ServerCalls.Until(() => RunningServer.Call(() => read(server.Clients.GetQCSyncHistoryManager())), isFinished);

        private T Qc<T>(Func<IQcService, T> call) => ServerCalls.Qc(server, call);

        // a committing run over the source objects, stopped at once
        [Theory, InlineData(false), InlineData(true)]
        public void AStoppedRunEndsAsInterrupted(bool mapping)
        {
            var types = MapBy(pair, Type, Type, "cn");
            var settings = SyncSettingsFactory.CreateProvisionSyncSettings();
            workflow.Steps.Add(new WorkflowStep
            {
                Name = "provision", SourceConnectionId = source.Id, TargetConnectionId = target.Id, SourceObjectType = Type, TargetObjectType = Type,
                LinkedConnectionsPairId = pair.Id, LinkedObjectTypesPairId = types.Id, StepSyncSettings = settings,
            });
            settings.AsProvisionSyncSettings.ProvisionFromContainers.Add(new ContainerNode(src));
            settings.AsProvisionSyncSettings.TargetContainer = new ContainerRule(new ContainerNode(dst));
            settings.AsProvisionSyncSettings.NameGenerationRules.Add(Attribute("cn"));

            // a client learns of the run's end from the monitor
            var ended = new ConcurrentBag<long>();
            var monitor = RunningServer.Call(() => server.Clients.CreateExecutionMonitor());
            monitor.OnWorkflowStatusChanged += (sender, e) => { if (e.ExecutionStatus == QcExecutionStatus.Finished) ended.Add(e.QCWorkflowRunSummary.RunId); };
            monitor.OnMappingStatusChanged += (sender, e) => { if (e.ExecutionStatus == QcExecutionStatus.Finished) ended.Add(e.RunSummary.RunId); };
            try
            {
                long id = Qc(c =>
                {
                    c.SaveConnection(source); c.SaveConnection(target); c.SaveLinkedConnectionsPair(pair); c.SaveWorkflow(workflow);
                    long run = mapping ? c.StartMappingRun(pair.Id, types.Id, true) : c.StartWorkflowRun(workflow.Id, null, true);
                    if (mapping) c.StopMappingRun(run); else c.StopWorkflowRun(run);
                    return run;
                });
                Assert.True(SpinWait.SpinUntil(() => ended.Contains(id), 60000), "the monitor reported no end of the stopped run");
                Assert.StartsWith((mapping ? ErrorStrings.MappingStopped : ErrorStrings.RunProfileStopped).Split('{')[0],
                    mapping ? Finished(h => h.GetMappingRunSummary(id), r => r.IsFinished).ErrorMessage : Finished(h => h.GetWorkflowRunSummary(id), r => r.IsFinished).ErrorMessage);
            }
            finally
            {
                // not waited for: under Mono the duplex session's close waits out its timeout (ServerExecutionTests)
                Task.Run(() => monitor.Dispose());
            }
        }

        // the first status changes that a new monitor gets come at once, from several runs
        [Fact]
        public void TheMonitorReportsTheStartAndEndOfEachOfSeveralRunsStartedAtOnce()
        {
            var workflows = Enumerable.Range(0, 8).Select(i => new Workflow { Name = "burst " + i + " " + tag }).ToList();
            Qc(c => { workflows.ForEach(c.SaveWorkflow); return 0; });
            var reported = new ConcurrentBag<(Guid, QcExecutionStatus)>();
            var monitor = RunningServer.Call(() => server.Clients.CreateExecutionMonitor());
            monitor.OnWorkflowStatusChanged += (sender, e) => reported.Add((e.WorkflowId, e.ExecutionStatus));
            try
            {
                Parallel.ForEach(workflows, w => Qc(c => c.StartWorkflowRun(w.Id, null, true)));
                // each run's start and end
                Assert.True(SpinWait.SpinUntil(() => workflows.All(w => reported.Contains((w.Id, QcExecutionStatus.InProgress)) && reported.Contains((w.Id, QcExecutionStatus.Finished))), 60000),
                    "the monitor reported " + reported.Count + " status changes of 16");
            }
            finally
            {
                Task.Run(() => monitor.Dispose());
                Qc(c => { workflows.ForEach(w => c.DeleteWorkflow(w.Id)); return 0; });
            }
        }

        [Fact]
        public void ThePasswordManagerResetsAndChangesThePasswordOfTheMappedObject()
        {
            string dn = "uid=pw" + tag + "," + dst;
            Add("dn: " + dn + "\nobjectClass: inetOrgPerson\nuid: pw" + tag + "\ncn: pw\nsn: Doe\nuserPassword: 0ld-Secret\n\n");
            target.PasswordSyncOptions.IsPasswordSyncEnabled = true;
            var types = MapBy(users, "user", "inetOrgPerson", "sn");
            long id = Qc(c => { c.SaveConnection(ad); c.SaveConnection(target); c.SaveLinkedConnectionsPair(users); return c.StartMappingRun(users.Id, types.Id, true); });
            Assert.Equal(QcRunStatus.Success, Finished(h => h.GetMappingRunSummary(id), r => r.IsFinished).Status);
            // the user's GUID: the AD user's anchor in the connector space
            Guid user = RunningServer.Call(() => { using (var cache = server.Clients.CreateQcConnectionCacheClient()) { cache.Client.Open(ad.Id);
                return cache.Client.GetObjects("user", new QcEntryFilter { Name = "Jane Doe" }, 1).Single().CreateAnchor(ad.UniqueIdAttributes); } });

            ServerCalls.Channel<IPasswordManager, int>("PasswordManagerService", pm =>
            {
                var connections = pm.GetAvailableConnectionsForUser(user).ToList();
                Assert.Equal(target.Name, connections.Single().name);
                Assert.True(pm.ResetPassword(user, "r3set-Secret", connections, out var errors), string.Join(";", errors.Values));
                LdapConnectorTests.Bind(dn, "r3set-Secret");
                Assert.True(pm.ChangePassword(user, "r3set-Secret", "n3w-Secret", connections, out errors), string.Join(";", errors.Values));
                LdapConnectorTests.Bind(dn, "n3w-Secret");
                return 0;
            });
        }
    }
}
