using System;
using System.Linq;
using System.Threading;
using Torritix.QuickConnect.CaptureAgentService;
using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Xunit;
using Ad = Torritix.QuickConnect.Tests.AdConnectors.Ldap;

namespace Torritix.QuickConnect.Tests.OnServer
{
    /// <summary>
    /// The running server's password-sync connection points (022 ConnectionPoints) in the directory (slapd), where the
    /// capture agent (009) finds the server. The machine's domain must be set (.ci/run: domainname example.local).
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
    }
}
