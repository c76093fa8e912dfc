using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.Tests.AdConnectors;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Xunit;

namespace Torritix.QuickConnect.Tests.ArsConnector
{
    /// <summary>
    /// The management-service connector as the server finds it (ArsConnector/ConnectorConfig.xml),
    /// against the stand-in directory (stubs/ldap: the service's RootDSE roots and edsa* attributes)
    /// reached through the ADSI stand-ins (EDMS: provider).
    /// </summary>
    public class ArsConnectorTests : IDisposable
    {
        private readonly IConnect connector = Ldap.Load("ArsConnector", "ArsConnector");
        private readonly string ou = "ou=ars" + Guid.NewGuid().ToString("N").Substring(0, 8) + "," + Ldap.Root;

        internal static Connection ArsConnection(string password = Ldap.Secret)
        {
            return Ldap.Connection("server", Ldap.Server + ":389", "user", Ldap.Admin, "password", password, "use-service-account", "false");
        }

        private T Connected<T>()
        {
            connector.Connect(ArsConnection().ConnectionParameters);
            return (T)connector;
        }

        public void Dispose()
        {
            connector.Disconnect();
            Ldap.Remove(ou);
        }

        [Fact]
        public void ConnectionCheckFindsTheManagedDomainOrFails()
        {
            var browse = Connected<IBrowse>();
            Assert.True(connector.IsConnected());
            var roots = browse.GetChildren(null).ToList();
            Assert.Equal(2, roots.Count);
            Assert.Equal(Ldap.Root, browse.GetChildren(roots[0]).Single().Path, StringComparer.OrdinalIgnoreCase);
            Assert.Empty(browse.GetChildren(roots[1]));

            var ex = Assert.Throws<ApplicationException>(() => connector.Connect(ArsConnection("wrong").ConnectionParameters));
            Assert.StartsWith("Can't connect to the management service:", ex.Message);
            Assert.False(connector.IsConnected());
        }
    }
}
