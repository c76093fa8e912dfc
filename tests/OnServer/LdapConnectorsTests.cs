using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.Tests.LdapConnectors;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Xunit;
using Generic = Torritix.QuickConnect.Connectors.GenericLDAPConnector.ConnectorImpl;

namespace Torritix.QuickConnect.Tests.OnServer
{
    /// <summary>The LDAP connectors (016) installed beside the running server, listed by it and run by its ConnectorProxy on slapd.</summary>
    [Collection(RunningServer.Name)]
    public class LdapConnectorsTests
    {
        private readonly RunningServer server;

        public LdapConnectorsTests(RunningServer server) { this.server = server; }

        /// <summary>A connection of the connector saved as the console saves it and read back from the server.</summary>
        private Connection Saved(string connectorId, params string[] parameters)
        {
            var connection = new Connection(Guid.NewGuid()) { Name = "h6 ldap " + Guid.NewGuid().ToString("N"), ConnectorId = connectorId };
            foreach (var p in LdapConnectorTests.Parameters())
                connection.ConnectionParameters.Add(new ConnectionParameter(p.Name, p.Value, p.Name == "password"));
            for (int i = 0; i < parameters.Length; i += 2) connection.ConnectionParameters.Add(parameters[i], parameters[i + 1]);
            RunningServer.Call(() => { using (var client = server.Clients.CreateQcServiceClient()) client.Client.SaveConnection(connection); });
            return RunningServer.Call(() => { using (var client = server.Clients.CreateQcServiceClient()) return client.Client.GetConnectionById(connection.Id); });
        }

        [Fact]
        public void TheServerListsTheLdapConnectorsAndConnectsThroughThem()
        {
            var connectors = RunningServer.Call(() => { using (var client = server.Clients.CreateQcServiceClient()) return client.Client.EnumerateConnectors(); });
            foreach (var id in new[] { "GenericLDAPConnector", "NovellConnector", "SunOneConnector" })
            {
                Assert.Equal("Torritix.QuickConnect.Connectors." + id + ".ConnectorImpl", connectors.Single(c => c.Id == id).ImplementationType);
                // Novell and SunOne load from their folders with the GenericLDAP assembly they derive from
                var saved = Saved(id);
                var domain = RunningServer.Call(() =>
                {
                    using (var proxy = server.Clients.CreateConnectorProxyClient())
                    {
                        proxy.Client.Connect(saved);
                        Assert.Contains(proxy.Client.GetClasses(), c => c.Name == "inetOrgPerson");
                        // the directory's unique id, which the server requests for the connection's anchors
                        Assert.Contains(proxy.Client.GetAttributes("inetOrgPerson"), a => a.Name == "entryUUID");
                        return proxy.Client.LookupContainerByPath("dc=example,dc=local");
                    }
                });
                Assert.Equal("dc=example,dc=local", domain.Id);
            }
        }

        static Request Create(string type, string parent, string name, params QcAttribute[] attributes)
        {
            var request = new ProvisionRequest { ObjectType = type, ParentPath = parent, Name = name };
            foreach (var a in attributes) request.Attributes.Add(a);
            return new Request(request);
        }

        /// <summary>
        /// The object jobs as the console runs them on a connection the server holds (its ConnectorProxy): create with the
        /// connection's naming attributes, modify with a password set, rename, move, import in scope, delete; read back from slapd.
        /// </summary>
        [Fact]
        public void TheServerCreatesChangesMovesAndDeletesDirectoryObjects()
        {
            var connection = Saved("GenericLDAPConnector", "naming-attributes", "organizationalUnit;ou;inetOrgPerson;uid");
            var admin = new Generic();
            admin.Connect(LdapConnectorTests.Parameters());
            string ou = "ou=srv" + Guid.NewGuid().ToString("N").Substring(0, 8) + ",dc=example,dc=local";
            try
            {
                var user = RunningServer.Call(() =>
                {
                    using (var proxy = server.Clients.CreateConnectorProxyClient())
                    {
                        var p = proxy.Client;
                        p.Connect(connection);
                        p.CreateObject(Create("organizationalUnit", "dc=example,dc=local", ou.Substring(3, 11)), new List<string>());
                        p.CreateObject(Create("organizationalUnit", ou, "sub"), new List<string>());
                        var created = p.CreateObject(Create("inetOrgPerson", ou, "jdoe", new QcAttribute("cn", "John Doe"), new QcAttribute("sn", "Doe")), new List<string>());
                        var update = new UpdateRequest();
                        update.Attributes.Add(new QcAttributeModification("mail", QcAttributeType.String, new[] { "jdoe@example.local" }, QcAttributeOperation.Replace));
                        update.Attributes.Add(new QcAttributeModification(Generic.NewPassword, QcAttributeType.String, new[] { "n3w-Secret" }, QcAttributeOperation.Replace));
                        p.ModifyObject(created, new Request(update), new List<string>());
                        var renamed = p.RenameObject(created, new Request(new UpdateRequest { Name = "john" }), new List<string>());
                        return p.MoveObject(renamed, new Request(new UpdateRequest { ParentPath = "ou=sub," + ou }), new List<string>());
                    }
                });

                Assert.Equal("uid=john,ou=sub," + ou, user.Path);
                Assert.Equal("jdoe@example.local", admin.ReimportObject(user, new QcAttributeNameCollection { "mail" }).Attributes.GetStringValue("mail"));
                Assert.Null(admin.ReimportObject(new SystemEntry { Path = "uid=jdoe," + ou, ObjectType = "inetOrgPerson" }, new QcAttributeNameCollection()));
                LdapConnectorTests.Bind(user.Path, "n3w-Secret");

                var imported = RunningServer.Call(() =>
                {
                    using (var proxy = server.Clients.CreateConnectorProxyClient())
                    {
                        var p = proxy.Client;
                        p.Connect(connection);
                        var scope = new List<ScopeEntry> { new ScopeEntry(p.LookupContainerByPath(ou), ScopeEntryType.Include) };
                        var cookie = p.CreateImportChannel("inetOrgPerson", new List<string> { "mail" }, scope, null, new QcAttributeNameCollection { "entryUUID" });
                        var page = p.GetImportedObjects(cookie, 100);
                        p.DisposeChannel(cookie);
                        p.DeleteObject(user);
                        return page;
                    }
                });
                Assert.Equal(user.Path, imported.Single().Path);
                Assert.Null(admin.ReimportObject(user, new QcAttributeNameCollection()));
            }
            finally
            {
                LdapConnectorTests.DeleteTree(admin, ou);
                admin.Disconnect();
                RunningServer.Call(() => { using (var client = server.Clients.CreateQcServiceClient()) client.Client.DeleteConnection(connection.Id); });
            }
        }
    }
}
