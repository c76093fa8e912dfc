using System;
using System.Linq;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.Tests.LdapConnectors;
using Xunit;

namespace Torritix.QuickConnect.Tests.OnServer
{
    /// <summary>The LDAP connectors (016) installed beside the running server, listed by it and run by its ConnectorProxy on slapd.</summary>
    [Collection(RunningServer.Name)]
    public class LdapConnectorsTests
    {
        private readonly RunningServer server;

        public LdapConnectorsTests(RunningServer server) { this.server = server; }

        [Fact]
        public void TheServerListsTheLdapConnectorsAndConnectsThroughThem()
        {
            var connectors = RunningServer.Call(() => { using (var client = server.Clients.CreateQcServiceClient()) return client.Client.EnumerateConnectors(); });
            foreach (var id in new[] { "GenericLDAPConnector", "NovellConnector", "SunOneConnector" })
                Assert.Equal("Torritix.QuickConnect.Connectors." + id + ".ConnectorImpl", connectors.Single(c => c.Id == id).ImplementationType);

            var connection = new Connection(Guid.NewGuid()) { Name = "h6 ldap " + server.Tag, ConnectorId = "GenericLDAPConnector" };
            foreach (var p in LdapConnectorTests.Parameters())
                connection.ConnectionParameters.Add(new ConnectionParameter(p.Name, p.Value, p.Name == "password"));
            RunningServer.Call(() => { using (var client = server.Clients.CreateQcServiceClient()) client.Client.SaveConnection(connection); });
            var saved = RunningServer.Call(() => { using (var client = server.Clients.CreateQcServiceClient()) return client.Client.GetConnectionById(connection.Id); });

            var domain = RunningServer.Call(() =>
            {
                using (var proxy = server.Clients.CreateConnectorProxyClient())
                {
                    proxy.Client.Connect(saved);
                    Assert.Contains(proxy.Client.GetClasses(), c => c.Name == "inetOrgPerson");
                    return proxy.Client.LookupContainerByPath("dc=example,dc=local");
                }
            });
            Assert.Equal("dc=example,dc=local", domain.Id);
        }
    }
}
