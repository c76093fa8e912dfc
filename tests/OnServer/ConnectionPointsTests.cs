using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Torritix.QuickConnect.CaptureAgentService;
using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.Tests.LdapConnectors;
using Xunit;
using Ad = Torritix.QuickConnect.Tests.AdConnectors.Ldap;

namespace Torritix.QuickConnect.Tests.OnServer
{
    /// <summary>
    /// The running server's password-sync connection points (022 ConnectionPoints) in the directory (slapd), where the
    /// capture agent (009) finds the server. The machine's domain must be set (tests/run.sh: domainname example.local).
    /// </summary>
    [Collection(RunningServer.Name)]
    public class ConnectionPointsTests
    {
        private readonly RunningServer server;

        public ConnectionPointsTests(RunningServer server) { this.server = server; }

        /// <summary>The connection's point as the capture agent's lookup finds it in the domain, once it is there (or gone).</summary>
        private static IConnectionPointDescription Found(Guid connectionId, bool present)
        {
            var environment = new CaptureAgentEnvironment();
            environment.BindingInfo.ServerName = Ad.Server + ":389";
            for (int i = 0; ; i++)
            {
                var point = new ConnectionPointHelper().FindConnectionPointsInDomain(environment.BindingInfo, Ad.Root).SingleOrDefault(p => p.ConnectionId == connectionId);
                if ((point != null) == present || i == 120) return point;
                Thread.Sleep(500);
            }
        }

        [Fact]
        public void APasswordSourcePublishesThePasswordServiceForTheCaptureAgentUntilItsRuleIsDeleted()
        {
            var source = Ad.Connection("bindOptions", "DomainController", "domainController", Ad.Server, "use-service-account", "false", "ssl-options", "None", "user", Ad.Admin, "password", Ad.Secret);
            (source.Name, source.ConnectorId) = ("cp source " + server.Tag, "AdConnector");
            var rule = new PasswordSynchronizationRule { SourceConnectionId = source.Id, TargetConnectionId = Guid.NewGuid(), SourceObjectType = "user", TargetObjectType = "user" };
            ServerCalls.Qc(server, c => { c.SaveConnection(source); c.SavePasswordSynchronizationRule(rule); return 0; });
            IConnectionPointDescription published, left;
            try
            {
                published = Found(source.Id, true);
            }
            finally
            {
                ServerCalls.Qc(server, c => { c.DeletePasswordSynchronizationRule(rule.Id); return 0; });
                left = Found(source.Id, false);
                ServerCalls.Qc(server, c => { c.DeleteConnection(source.Id); return 0; });
            }

            Assert.NotNull(published);
            Assert.Equal("net.tcp://" + EnvironmentInformation.GetFQDN() + ":8733/Torritix.QuickConnect.Server/QcPasswordService", published.ServiceURL);
            Assert.Contains("PasswordSync", published.SupportedActions);
            Assert.Null(left);
        }

        /// <summary>
        /// A password-sync rule saved and run on the server: the AD user Jane Doe (slapd) mapped by sn to a new entry under
        /// an OU of the test's own, the rule's target; the capture is given Jane Doe's objectGUID and the target's DN.
        /// </summary>
        private void WithAPasswordSyncRule(string name, Action<Guid, string> capture)
        {
            string ou = "ou=" + name + server.Tag + ",dc=example,dc=local", dn = "uid=" + name + server.Tag + "," + ou;
            Ad.Add("dn: " + ou + "\nobjectClass: organizationalUnit\nou: " + name + server.Tag + "\n\ndn: " + dn + "\nobjectClass: inetOrgPerson\ncn: cp\nsn: Doe\nuserPassword: 0ld-Secret\n\n");
            var source = Ad.Connection("bindOptions", "DomainController", "domainController", Ad.Server, "use-service-account", "false", "ssl-options", "None", "user", Ad.Admin, "password", Ad.Secret);
            (source.Name, source.ConnectorId) = (name + " agent source " + server.Tag, "AdConnector");
            source.UniqueIdAttributes.Add("objectGUID");
            var target = ServerRunsTests.Directory(name + " agent target " + server.Tag, ou);
            target.PasswordSyncOptions.IsPasswordSyncEnabled = true;
            // the AD user (Jane Doe) mapped to the target entry by sn
            var pair = new LinkedConnectionsPair(source.Id, target.Id);
            var types = pair.LinkedObjectTypePairs.GetExistingOrCreateNewItem(source.Id, target.Id, "user", "inetOrgPerson", out _);
            var condition = types.CreateNewMappingCondition();
            condition.ValueRule[source.Id] = condition.ValueRule[target.Id] = ValueGenerationRuleFactory.CreateAttributeValueRule();
            condition.ValueRule[source.Id].AsAttributeValueRule.SourceAttributeName = "sn";
            types.MappingRules.Add(types.CreateNewMappingRule());
            types.MappingRules.Last().Add(condition);
            var rule = new PasswordSynchronizationRule { SourceConnectionId = source.Id, TargetConnectionId = target.Id, SourceObjectType = "user", TargetObjectType = "inetOrgPerson",
                LinkedConnectionsPairId = pair.Id, LinkedObjectTypesPairId = types.Id };
            long run = ServerCalls.Qc(server, c => { c.SaveConnection(source); c.SaveConnection(target); c.SaveLinkedConnectionsPair(pair); c.SavePasswordSynchronizationRule(rule); return c.StartMappingRun(pair.Id, types.Id, true); });
            try
            {
                Assert.True(SpinWait.SpinUntil(() => RunningServer.Call(() => server.Clients.GetQCSyncHistoryManager().GetMappingRunSummary(run)).IsFinished, 120000));
                Guid user = RunningServer.Call(() => { using (var cache = server.Clients.CreateQcConnectionCacheClient()) { cache.Client.Open(source.Id);
                    return cache.Client.GetObjects("user", new QcEntryFilter { Name = "Jane Doe" }, 1).Single().CreateAnchor(source.UniqueIdAttributes); } });
                Assert.NotNull(Found(source.Id, true));
                capture(user, dn);
            }
            finally
            {
                ServerCalls.Qc(server, c => { c.DeletePasswordSynchronizationRule(rule.Id); c.DeleteLinkedConnectionsPair(pair.Id); c.DeleteConnection(source.Id); c.DeleteConnection(target.Id); return 0; });
                Ad.Remove(ou);
            }
        }

        [Fact]
        public void APasswordCapturedByTheAgentReachesTheServerThroughThePointAndIsSetOnTheRulesTarget()
        {
            WithAPasswordSyncRule("cp", (user, dn) =>
            {
                // the agent as the service runs it: the point from the domain, its own net.tcp client
                var environment = new CaptureAgentEnvironment();
                environment.BindingInfo.ServerName = Ad.Server + ":389";
                var agent = new PasswordEventProcessor(environment, new ConnectionPointManager(new CaptureAgentService.ConfigurationManager(), new ConnectionPointHelper()),
                    url => new QcPasswordServiceClient(new NetTcpBinding(), new EndpointAddress(url)));
                Assert.NotEqual(0, RunningServer.Call(() => agent.ProcessPassword(DateTime.UtcNow, user, "user", "c4ptured-Secret")));
                Assert.True(SpinWait.SpinUntil(() => Ad.CanBind(dn, "c4ptured-Secret"), 60000), "the captured password was not set on " + dn);
            });
        }

        /// <summary>Whether the OpenLDAP tools bind as the entry with the password.</summary>
        private static bool Binds(string dn, string password)
        {
            using (var bind = Process.Start(new ProcessStartInfo("ldapwhoami", "-x -H ldap://127.0.0.1 -D \"" + dn + "\" -w " + password) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
            {
                bind.WaitForExit();
                return bind.ExitCode == 0;
            }
        }

        [Fact]
        public void TheCaptureAgentUnderMonoServiceSetsAChangeFromThePasswordFilterOnTheRulesTargetAndLogsItsStages()
        {
            string events = Path.Combine(server.Work, "agent-events"), filter = Path.Combine(server.Work, "password-filter");
            var environment = new Dictionary<string, string> { { "MONO_EVENTLOG_TYPE", "local:" + events }, { "QC_PASSWORD_FILTER_DIR", filter } };
            WithAPasswordSyncRule("ca", (user, dn) => server.MonoService(Path.Combine(server.Root, "009_TorritixQuickConnectCaptureAgent", "bin", "Debug", "Torritix.QuickConnect.CaptureAgentService.exe"), environment, () =>
            {
                // one change as the password filter stand-in stores it (README)
                var change = new ProcessStartInfo("sh", Path.Combine(server.Root, "stubs", "PasswordFilter", "change.sh") + " " + user.ToString("B") + " user N3w-captured") { UseShellExecute = false };
                change.EnvironmentVariables["QC_PASSWORD_FILTER_DIR"] = filter;
                Process.Start(change).WaitForExit();
                Assert.True(SpinWait.SpinUntil(() => Binds(dn, "N3w-captured"), 90000), "the captured password was not set on " + dn);
            }));

            // the agent's event log (Mono: one file per event): started, the point selected, the password processed, stopped
            var ids = Directory.GetFiles(Path.Combine(events, "QC Server"), "*.log").OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f)))
                .Select(f => File.ReadAllLines(f).First(l => l.StartsWith("InstanceID: ")).Substring(12)).ToList();
            var stages = new[] { "10301", "10304", "10306", "10302" };
            Assert.Equal(stages, ids.Where(stages.Contains).Distinct());
        }
    }
}
