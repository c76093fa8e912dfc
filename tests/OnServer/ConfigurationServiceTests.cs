using System;
using System.Linq;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Xunit;

namespace Torritix.QuickConnect.Tests.OnServer
{
    /// <summary>The server's jobs of the configuration service: databases made by the server, a connection saved and read back after a restart; the service host (036) on them.</summary>
    [Collection(RunningServer.Name)]
    public class ConfigurationServiceTests
    {
        private readonly RunningServer server;

        public ConfigurationServiceTests(RunningServer server) { this.server = server; }

        [Fact]
        public void TheServerWorksOnTheDatabasesItMade()
        {
            DbConfig current = RunningServer.Call(() => { using (var client = server.Clients.CreateQcServiceConfigurationClient()) return client.Client.GetCurrentConfigurationDb(); });
            Assert.Equal(server.ConfigurationDb.Database, current.Database);
        }

        [Fact]
        public void TheServiceHostUnderMonoServiceWorksOnTheSameDatabases()
        {
            server.AsService(() => Assert.Equal(server.ConfigurationDb.Database,
                RunningServer.Call(() => { using (var client = server.Clients.CreateQcServiceConfigurationClient()) return client.Client.GetCurrentConfigurationDb(); }).Database));
        }

        [Fact]
        public void AConnectionSavedAsTheConsoleSavesItIsReadBackAfterARestart()
        {
            // the console's ConnectionsManager.SaveItem: IQcService.SaveConnection; the server encrypts what must be
            var connection = new Connection(Guid.NewGuid()) { Name = "h5 restart " + server.Tag, Description = "kept", ConnectorId = "H5.NoConnector" };
            connection.ConnectionParameters.Add(new ConnectionParameter("server", "dir.example.local", false));
            connection.ConnectionParameters.Add(new ConnectionParameter("password", "s3cret", true));
            connection.UniqueIdAttributes.Add("objectGUID");
            RunningServer.Call(() => { using (var client = server.Clients.CreateQcServiceClient()) client.Client.SaveConnection(connection); });

            server.Restart();

            Connection read = RunningServer.Call(() => { using (var client = server.Clients.CreateQcServiceClient()) return client.Client.GetConnectionById(connection.Id); });
            Assert.Equal(new[] { connection.Name, "kept", "H5.NoConnector" }, new[] { read.Name, read.Description, read.ConnectorId });
            Assert.Equal("dir.example.local", read.ConnectionParameters["server"].Value);
            Assert.True(read.ConnectionParameters["password"].IsEncrypted);
            Assert.DoesNotContain("s3cret", read.XmlRepresentation);
            Assert.Equal(new[] { "objectGUID" }, read.UniqueIdAttributes.Cast<string>());
            Assert.Contains(RunningServer.Call(() => { using (var client = server.Clients.CreateQcServiceClient()) return client.Client.EnumerateConnections(); }), c => c.Id == connection.Id);
        }
    }
}
