using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using Xunit;

namespace Torritix.QuickConnect.Tests.OnServer
{
    /// <summary>
    /// The console (034 LocalConfiguration.GetConnectorPageManager) finds a connector's pages from
    /// the connector info the server sends: its UIConfiguration, in the folder ConnectorPath names.
    /// </summary>
    [Collection(RunningServer.Name)]
    public class ConsoleConnectorPagesTests
    {
        private readonly RunningServer server;

        public ConsoleConnectorPagesTests(RunningServer server)
        {
            this.server = server;
        }

        [Fact]
        public void ConnectorInfoFromTheServerLeadsTheConsoleToEachConnectorsPageManager()
        {
            var connectors = RunningServer.Call(() =>
            {
                using (var client = CommunicationUtils.CreateConfiguredClient<IQcConnectorsEnumeratorService, QcConnectorsEnumeratorServiceClient>(
                    new QcCommunicationProvider(new QcServiceConnectionParameters("localhost", 8733)), (b, a) => new QcConnectorsEnumeratorServiceClient(b, a), "QcConnectorsEnumerator", "Torritix.QuickConnect.Server"))
                    return client.Client.EnumerateConnectors();
            });

            foreach (var id in new[] { "AdamConnector", "AdConnector", "LyncConnector", "RalveLiaConnector" })
            {
                var info = connectors.Single(c => c.Id == id);
                var dll = Path.Combine(info.ConnectorPath, new AssemblyName(info.UIConfiguration.ImplementationDll).Name + ".dll");
                // WPF does not run here, so the manager is checked, not created (Activator.CreateInstance)
                var type = Assembly.LoadFrom(dll).GetType(info.UIConfiguration.ImplementationType);
                Assert.True(type != null && type.IsSubclassOf(typeof(ConnectorUI)), id);
            }
        }
    }
}
