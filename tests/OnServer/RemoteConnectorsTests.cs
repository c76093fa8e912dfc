using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Torritix.QuickConnect.ServiceModel.Internal;
using Xunit;

namespace Torritix.QuickConnect.Tests.OnServer
{
    /// <summary>
    /// The server reaching the connectors of a remote connectors host (030, started as README starts it,
    /// with the connectors beside it) through a connection's remote-access parameters.
    /// </summary>
    [Collection(RunningServer.Name)]
    public class RemoteConnectorsTests : IDisposable
    {
        private readonly RunningServer server;
        private readonly Process host;

        public RemoteConnectorsTests(RunningServer server)
        {
            this.server = server;
            var exe = Path.Combine(server.Root, "030_TorritixQuickConnect", "bin", "Debug", "Torritix.QuickConnect.RemoteConnectorsHosts.Console.exe");
            var start = new ProcessStartInfo("mono", "\"" + exe + "\"") { RedirectStandardInput = true, UseShellExecute = false };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            host = Process.Start(start);
            // the enumerator on the connection's port, the connector proxy on the next
            foreach (var port in new[] { 8080, 8081 })
            {
                for (var deadline = DateTime.Now.AddSeconds(30); ; Thread.Sleep(300))
                {
                    try { new TcpClient("localhost", port).Close(); break; }
                    catch (SocketException) when (DateTime.Now < deadline) { }
                }
            }
        }

        public void Dispose()
        {
            host.StandardInput.WriteLine();
            if (!host.WaitForExit(30000)) host.Kill();
        }

        /// <summary>An AD connection to the stand-in directory, through the remote host as the console's RemoteParametersHelper sets it.</summary>
        private static Connection RemoteAd(string connectorId, string password = "secret")
        {
            var connection = new Connection(Guid.NewGuid()) { Name = "h4 remote", ConnectorId = connectorId };
            var remote = new[] { "useRemotedConnector", "True", "remotedServer", "localhost", "remotedServerPort", "8080", "useServiceAccountForRemotedConnector", "True" };
            var ad = new[] { "bindOptions", "DomainController", "domainController", "127.0.0.1", "user", "cn=admin,dc=example,dc=local", "password", password,
                "use-service-account", "false", "ssl-options", "None" };
            for (int i = 0; i < remote.Length; i += 2) connection.RemoteAccessParameters.Add(remote[i], remote[i + 1]);
            for (int i = 0; i < ad.Length; i += 2) connection.ConnectionParameters.Add(ad[i], ad[i + 1], ad[i] == "password");
            return connection;
        }

        private string CheckSettings(Connection connection)
        {
            return RunningServer.Call(() => { using (var c = server.Clients.CreateQcServiceClient()) return c.Client.CheckRemoteConnectorSettings(connection); });
        }

        [Fact]
        public void TheServerFindsTheConnectorsTheRemoteHostServes()
        {
            Assert.Equal("", CheckSettings(RemoteAd("AdConnector")));
            Assert.Equal("Can't find connector 'NoSuchConnector'", CheckSettings(RemoteAd("NoSuchConnector")));
        }

        /// <summary>Saves the connection as the console saves it (the server encrypts the password), then connects through the remote host.</summary>
        private T ThroughTheRemoteHost<T>(string password, Func<IConnectorProxy, T> job)
        {
            var connection = RemoteAd("AdConnector", password);
            RunningServer.Call(() => { using (var c = server.Clients.CreateQcServiceClient()) c.Client.SaveConnection(connection); });
            try
            {
                var saved = RunningServer.Call(() => { using (var c = server.Clients.CreateQcServiceClient()) return c.Client.GetConnectionById(connection.Id); });
                return RunningServer.Call(() =>
                {
                    using (var c = server.Clients.CreateConnectorProxyClient())
                    {
                        c.Client.Connect(saved);
                        return job(c.Client);
                    }
                });
            }
            finally
            {
                RunningServer.Call(() => { using (var c = server.Clients.CreateQcServiceClient()) c.Client.DeleteConnection(connection.Id); });
            }
        }

        [Fact]
        public void AConnectionThroughTheRemoteHostAnswersItsConnectionCheck()
        {
            Assert.Contains(ThroughTheRemoteHost("secret", proxy => proxy.GetClasses()), s => s.Name == "user");
        }

        [Fact]
        public void AContainerLookedUpByItsPathThroughTheRemoteHostIsThatContainer()
        {
            const string people = "ou=People,dc=example,dc=local";
            Assert.Equal(people, ThroughTheRemoteHost("secret", proxy => proxy.LookupContainerByPath(people)).Path);
        }

        [Fact]
        public void AConnectorErrorOnTheRemoteHostReachesTheServerAtOnce()
        {
            var fault = ServerCalls.Fault(() => ThroughTheRemoteHost("wrong", proxy => true));
            Assert.Contains("unable to connect to Active Directory:", fault.Message);
        }
    }
}
