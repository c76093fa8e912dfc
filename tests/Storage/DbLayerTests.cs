using System;
using System.ServiceModel;
using Torritix.QuickConnect.ConfigurationManagers;
using Torritix.QuickConnect.Tests.OnServer;
using Xunit;

namespace Torritix.QuickConnect.Tests.Storage
{
    /// <summary>The server's DB layer on a thread where Mono's WCF opened a net.tcp host (which leaves an ambient transaction behind).</summary>
    public class DbLayerTests
    {
        [ServiceContract]
        public interface IPing { [OperationContract] void Ping(); }

        public class Ping : IPing { void IPing.Ping() { } }

        [Fact]
        public void DbWorkOnAThreadThatOpenedAHostIsNotHeldInItsTransaction()
        {
            var db = RunningServer.Db("qcenlist" + Guid.NewGuid().ToString("N").Substring(0, 8));
            RunningServer.OnOwnThread(() =>
            {
                var host = new ServiceHost(typeof(Ping));
                var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
                listener.Start();
                int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                host.AddServiceEndpoint(typeof(IPing), new NetTcpBinding(), "net.tcp://localhost:" + port + "/ping");
                host.Open();
                host.Close();

                var dbs = ConfigManagers.DbConfigurationManager;
                dbs.CreateDb(db);
                try
                {
                    Assert.True(dbs.IsDbExists(db));
                }
                finally
                {
                    dbs.DropDb(db);
                }
            });
        }
    }
}
