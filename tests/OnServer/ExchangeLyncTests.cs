using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Xunit;
using P = Torritix.QuickConnect.Connectors.ExchangeConnectorUI.ExConnectionInfoHelper.ConnectorParameterNames;

namespace Torritix.QuickConnect.Tests.OnServer
{
    /// <summary>
    /// The Exchange and Lync connectors installed beside the running server, run by its ConnectorProxy service on
    /// connections that the server holds, against the example servers of the PowerShell stand-in in the server's process
    /// (stubs/PowerShell/ExampleServers.xml; Exchange's domain controller is slapd): what is written is read back through
    /// the server.
    /// </summary>
    [Collection(RunningServer.Name)]
    public class ExchangeLyncTests
    {
        private readonly RunningServer server;

        public ExchangeLyncTests(RunningServer server) { this.server = server; }

        /// <summary>A connection of the connector to the host, saved through the server and read back from it.</summary>
        private Connection Saved(string connectorId, string host)
        {
            var connection = new Connection { Name = "h3 " + connectorId + " " + Guid.NewGuid().ToString("N"), ConnectorId = connectorId };
            var p = connection.ConnectionParameters;
            if (connectorId == "ExchangeConnector")
            {
                p.Add(P.ServerName, host);
                p.Add(P.AutoSelectServer, "false");
                p.Add(P.UseServiceAccount, "true");
                p.Add(P.AuthenticationType, "Basic");
                p.Add(P.ExchangeVersion, "Exchange_2010");
            }
            else
            {
                p.Add("ServiceAPIUrl", host);
                p.Add("AdministratorLogin", "EXAMPLE\\admin");
                p.Add("AdministratorPassword", "secret", true);
            }
            RunningServer.Call(() => { using (var client = server.Clients.CreateQcServiceClient()) client.Client.SaveConnection(connection); });
            return RunningServer.Call(() => { using (var client = server.Clients.CreateQcServiceClient()) return client.Client.GetConnectionById(connection.Id); });
        }

        private T OnProxy<T>(Connection connection, Func<IConnectorProxy, T> work)
        {
            return RunningServer.Call(() =>
            {
                using (var proxy = server.Clients.CreateConnectorProxyClient())
                {
                    proxy.Client.Connect(connection);
                    return work(proxy.Client);
                }
            });
        }

        private static IList<SystemEntry> Import(IConnectorProxy proxy, string objectType, params string[] attributes)
        {
            var cookie = proxy.CreateImportChannel(objectType, attributes.ToList(), new List<ScopeEntry>(), null);
            var page = proxy.GetImportedObjects(cookie, 100);
            proxy.DisposeChannel(cookie);
            return page;
        }

        private static Request Create(string objectType, params QcAttribute[] attributes)
        {
            var request = new ProvisionRequest { ObjectType = objectType };
            foreach (var a in attributes) request.Attributes.Add(a);
            return new Request(request);
        }

        private static Request Modify(string attribute, string value)
        {
            var request = new UpdateRequest();
            request.Attributes.Add(new QcAttributeModification(attribute, QcAttributeType.String, new[] { value }, QcAttributeOperation.Replace));
            return new Request(request);
        }

        [Fact]
        public void TheServerListsExchangeAndLyncInstalledBesideIt()
        {
            var connectors = RunningServer.Call(() => { using (var client = server.Clients.CreateQcServiceClient()) return client.Client.EnumerateConnectors(); });

            Assert.Equal("Torritix.QuickConnect.Connectors.ExchangeConnector.Connector", connectors.Single(c => c.Id == "ExchangeConnector").ImplementationType);
            Assert.Equal("Torritix.QuickConnect.Connectors.LyncConnector.LyncConnector", connectors.Single(c => c.Id == "LyncConnector").ImplementationType);
        }

        [Theory]
        [InlineData("ExchangeConnector", "exch01.example.local")]
        [InlineData("LyncConnector", "lync01.example.local")]
        public void ConnectionCheckOpensTheServersShellOrFails(string connectorId, string host)
        {
            Assert.True(OnProxy(Saved(connectorId, host), proxy => true));

            var nowhere = Saved(connectorId, "nowhere.example.local");
            Assert.ThrowsAny<Exception>(() => OnProxy(nowhere, proxy => true));
        }

        [Theory]
        [InlineData("ExchangeConnector", "exch01.example.local", "Mailbox", "PrimarySmtpAddress", "Bob Ray")]
        [InlineData("LyncConnector", "lync01.example.local", "User", "SipAddress", "Bob Ray")]
        public void SchemaAndImportOfTheRecipients(string connectorId, string host, string objectType, string attribute, string name)
        {
            var read = OnProxy(Saved(connectorId, host), proxy => Tuple.Create(proxy.GetClasses(), proxy.GetAttributes(objectType), Import(proxy, objectType, attribute)));

            Assert.Contains(read.Item1, c => c.Name == objectType);
            Assert.Contains(read.Item2, a => a.Name == attribute);
            Assert.NotNull(read.Item3.Single(e => e.Name == name).Attributes[attribute]);
        }

        [Fact]
        public void ExchangeMailEnablesModifiesAndDisablesAMailbox()
        {
            var read = OnProxy(Saved("ExchangeConnector", "exch01.example.local"), proxy =>
            {
                var created = proxy.CreateObject(Create("Mailbox", new QcAttribute("Identity", "ann"), new QcAttribute("Alias", "ann"), new QcAttribute("Database", "DB01")), new List<string> { "ObjectID" });
                proxy.ModifyObject(created, Modify("DisplayName", "Ann Lee-Ray"), new List<string>());
                var imported = Import(proxy, "Mailbox", "DisplayName").Single(e => e.Name == "Ann Lee");
                proxy.DeleteObject(created);
                return Tuple.Create(imported, Import(proxy, "Mailbox"));
            });

            Assert.Equal("Ann Lee-Ray", read.Item1.Attributes["DisplayName"].GetStringValue());
            Assert.DoesNotContain(read.Item2, e => e.Name == "Ann Lee");
        }

        [Fact]
        public void LyncEnablesMovesAndDisablesAUser()
        {
            var read = OnProxy(Saved("LyncConnector", "lync01.example.local"), proxy =>
            {
                var created = proxy.CreateObject(Create("User", new QcAttribute("Identity", "ann"), new QcAttribute("SipAddress", "sip:ann@example.local"),
                    new QcAttribute("RegistrarPool", "pool01.example.local")), new List<string> { "Identity" });
                proxy.ModifyObject(created, Modify("RegistrarPool", "pool02.example.local"), new List<string>());
                var imported = Import(proxy, "User", "RegistrarPool").Single(e => e.Name == "Ann Lee");
                proxy.DeleteObject(created);
                return Tuple.Create(imported, Import(proxy, "User"));
            });

            Assert.Equal("pool02.example.local", read.Item1.Attributes["RegistrarPool"].GetStringValue());
            Assert.DoesNotContain(read.Item2, e => e.Name == "Ann Lee");
        }
    }
}
