using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Torritix.QuickConnect.Server;
using Torritix.QuickConnect.ServerCommon.Exceptions;
using Torritix.QuickConnect.ServiceModel.Internal;
using Xunit;

namespace Torritix.QuickConnect.Tests.Server
{
    public class ServerServicesTests
    {
        /// <summary>
        /// Sync-history and objects channels hand out pages of at most pageSize items in order;
        /// an empty page ends the channel, and a disposed or unknown channel is refused.
        /// </summary>
        [Fact]
        public void ChannelsPageThroughResultsUntilEmpty()
        {
            var channels = new SyncHistoryChannelManager();
            Guid cookie = channels.CreateChannel(Enumerable.Range(1, 7).Select(i => i.ToString()), 2);

            var pages = new List<IList<string>>();
            IList<string> page;
            while ((page = channels.GetNextItems<string>(cookie, 3)).Count > 0)
            {
                pages.Add(page);
            }

            Assert.Equal(new[] { 3, 3, 1 }, pages.Select(p => p.Count));
            Assert.Equal(Enumerable.Range(1, 7).Select(i => i.ToString()), pages.SelectMany(p => p));

            Guid other = channels.CreateChannel(new[] { "x" });
            channels.DisposeAllChannels();
            Assert.Throws<ArgumentOutOfRangeException>(() => channels.GetNextItems<string>(other, 1));
            Assert.False(channels.DisposeChannel(cookie));
        }

        /// <summary>
        /// A connection-cache session serves a connection only after Open; a session that was
        /// never opened, or was closed, is refused.
        /// </summary>
        [Fact]
        public void TheConnectionCacheRefusesReadsBeforeOpenAndAfterClose()
        {
            var cache = new QcConnectionCacheService();
            Assert.Throws<QcServiceException>(() => cache.AvailableObjectTypes());
            cache.Close();
            Assert.Throws<QcServiceException>(() => cache.CreateGetObjectsChannel("user", null));
        }

        /// <summary>
        /// Two connections that differ only in their encrypted password do not share a pooled
        /// connector; the same settings do.
        /// </summary>
        [Fact]
        public void PooledConnectorsAreNotSharedAcrossDifferentEncryptedPasswords()
        {
            Func<byte, Connection> connection = b =>
            {
                var c = new Connection();
                c.ConnectionParameters.Add("host", "ldap.example.local");
                c.ConnectionParameters.Add(new ConnectionParameter("password", "", true) { EncryptedValue = new[] { b } });
                return c;
            };
            var pool = new CachedConnectorsPool();
            Assert.True(pool.PutConnectorInstance(connection(1), null));

            IQcConnector connector;
            Assert.False(pool.TryGetConnectorInstance(connection(2), out connector));
            Assert.True(pool.TryGetConnectorInstance(connection(1), out connector));
        }

        private class HostManagerStub : IServiceHostManager
        {
            public ServiceHostOpeningStatus[] Statuses = new ServiceHostOpeningStatus[0];
            public EndpointAddress GetQcPasswordSerivceEndpointAddress() { return null; }
            public void OpenConfigurationHost() { }
            public bool Open() { return true; }
            public void Close() { }
            public void CloseConfigurationHost() { }
            public ServiceHostOpeningStatus[] GetHostStatuses() { return Statuses; }
        }

        /// <summary>
        /// The configuration host reports the first service host that did not open, or success.
        /// </summary>
        [Fact]
        public void ConfigurationHostReportsTheFirstHostThatFailed()
        {
            IServiceHostManager previous = Managers.ServiceHostManager;
            var stub = new HostManagerStub();
            Managers.ServiceHostManager = stub;
            try
            {
                var configuration = new QcServiceHostConfiguration();
                stub.Statuses = new[] { new ServiceHostOpeningStatus { Name = "QcService", Result = ServiceHostOpeningResult.Success } };
                Assert.Equal(ServiceHostOpeningResult.Success, configuration.GetServiceHostStatus().Result);

                stub.Statuses = new[]
                {
                    new ServiceHostOpeningStatus { Name = "QcService", Result = ServiceHostOpeningResult.Success },
                    new ServiceHostOpeningStatus { Name = "QcSyncHistory", Result = ServiceHostOpeningResult.AddressAlreadyInUse },
                    new ServiceHostOpeningStatus { Name = "QcRollback", Result = ServiceHostOpeningResult.AddressAlreadyInUse }
                };
                ServiceHostOpeningStatus status = configuration.GetServiceHostStatus();
                Assert.Equal("QcSyncHistory", status.Name);
                Assert.Equal(ServiceHostOpeningResult.AddressAlreadyInUse, status.Result);
            }
            finally
            {
                Managers.ServiceHostManager = previous;
            }
        }
    }
}
