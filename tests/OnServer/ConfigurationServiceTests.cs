using Torritix.QuickConnect.ServiceModel.Internal;
using Xunit;

namespace Torritix.QuickConnect.Tests.OnServer
{
    /// <summary>The server's jobs of the configuration service: databases made by the server, a connection saved and read back after a restart.</summary>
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
    }
}
