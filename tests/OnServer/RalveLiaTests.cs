using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.Connectors.RalveLia;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Xunit;

namespace Torritix.QuickConnect.Tests.OnServer
{
    /// <summary>
    /// The RalveLia connector installed beside the running server, run by its ConnectorProxy service on connections that
    /// the server holds, against the example database of the identity-manager stand-in in the server's process
    /// (stubs/VI/ExampleDatabase.cs): what is written is read back through the server.
    /// </summary>
    [Collection(RunningServer.Name)]
    public class RalveLiaTests
    {
        private const string Sales = "<Key><T>Container</T><P>C1</P></Key>", It = "<Key><T>Container</T><P>C2</P></Key>";
        private readonly RunningServer server;

        public RalveLiaTests(RunningServer server) { this.server = server; }

        private Connection Saved(string database)
        {
            var connection = new Connection { Name = "h3 RalveLia " + Guid.NewGuid().ToString("N"), ConnectorId = "RalveLiaConnector" };
            connection.ConnectionParameters.Add(ConnectionInfoHelper.Parameters.DBServer, "localhost");
            connection.ConnectionParameters.Add(ConnectionInfoHelper.Parameters.DBDatabase, database);
            RunningServer.Call(() => { using (var client = server.Clients.CreateQcServiceClient()) client.Client.SaveConnection(connection); });
            return RunningServer.Call(() => { using (var client = server.Clients.CreateQcServiceClient()) return client.Client.GetConnectionById(connection.Id); });
        }

        private T OnProxy<T>(Func<IConnectorProxy, T> work, string database = "RalveLiaExample")
        {
            var connection = Saved(database);
            return RunningServer.Call(() =>
            {
                using (var proxy = server.Clients.CreateConnectorProxyClient())
                {
                    proxy.Client.Connect(connection);
                    return work(proxy.Client);
                }
            });
        }

        private static IList<SystemEntry> Accounts(IConnectorProxy proxy)
        {
            var cookie = proxy.CreateImportChannel("Account", new List<string> { "CN", "LastName" }, new List<ScopeEntry>(), null);
            var page = proxy.GetImportedObjects(cookie, 100);
            proxy.DisposeChannel(cookie);
            return page;
        }

        [Fact]
        public void TheServerListsTheConnectorAndItsConnectionChecksTheDatabase()
        {
            var connectors = RunningServer.Call(() => { using (var client = server.Clients.CreateQcServiceClient()) return client.Client.EnumerateConnectors(); });
            Assert.Equal("Torritix.QuickConnect.Connectors.RalveLia.ConnectorImplProxy", connectors.Single(c => c.Id == "RalveLiaConnector").ImplementationType);

            Assert.True(OnProxy(proxy => true));
            Assert.ThrowsAny<Exception>(() => OnProxy(proxy => true, "no_such_db"));
        }

        [Fact]
        public void SchemaAndImportOfTheAccounts()
        {
            var read = OnProxy(proxy => Tuple.Create(proxy.GetClasses(), proxy.GetAttributes("Account"), Accounts(proxy)));

            Assert.Contains(read.Item1, c => c.Name == "Container");
            Assert.Equal(QcAttributeType.ObjectReference, read.Item2.Single(a => a.Name == "UID_Container").Type);
            var anna = read.Item3.Single(e => e.Name == "anna");
            Assert.Equal(Sales, anna.ParentPath);
            Assert.Equal("Smith", anna.Attributes["LastName"].GetStringValue());
        }

        [Fact]
        public void CreateModifyMoveAndDeleteAnAccount_RenameIsRefused()
        {
            var read = OnProxy(proxy =>
            {
                var create = new ProvisionRequest { ObjectType = "Account", ParentPath = Sales };
                create.Attributes.Add(new QcAttribute("CN", "bert"));
                var created = proxy.CreateObject(new Request(create), new List<string> { "CN" });
                var modify = new UpdateRequest();
                modify.Attributes.Add(new QcAttributeModification("LastName", QcAttributeType.String, new[] { "Baker" }, QcAttributeOperation.Replace));
                proxy.ModifyObject(created, new Request(modify), new List<string>());
                proxy.MoveObject(created, new Request(new UpdateRequest { ParentPath = It }), new List<string>());
                Assert.ThrowsAny<Exception>(() => proxy.RenameObject(created, new Request(new UpdateRequest { Name = "bertie" }), new List<string>()));
                var bert = Accounts(proxy).Single(e => e.Name == "bert");
                proxy.DeleteObject(created);
                return Tuple.Create(bert, Accounts(proxy));
            });

            Assert.Equal("Baker", read.Item1.Attributes["LastName"].GetStringValue());
            Assert.Equal(It, read.Item1.ParentPath);
            Assert.DoesNotContain(read.Item2, e => e.Name == "bert");
        }
    }
}
