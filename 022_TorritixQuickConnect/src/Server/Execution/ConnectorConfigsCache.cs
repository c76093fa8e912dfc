/*
 * Caches connector descriptions by connector id string and loads each one at most once, through a
 * provider that the factory builds for the requesting connection. A description that cannot be
 * found raises an error and is not cached.
 */
using System;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server.Execution
{
    internal class ConnectorConfigsCache
    {
        private IConnectorProvidersFactory ConnectorProvidersFactory { get; set; }

        private readonly ThreadSafeCache<string, QcConnectorInfo> cache = new ThreadSafeCache<string, QcConnectorInfo>();
        
        public ConnectorConfigsCache(IConnectorProvidersFactory connectorProvidersFactory)
        {
            this.ConnectorProvidersFactory = connectorProvidersFactory;
        }

        public QcConnectorInfo GetConnectorConfig(Connection connection)
        {
            // The provider is created on every call, even when the description is already cached
            // and the provider goes unused.
            IConnectorProvider connectorProvider = this.ConnectorProvidersFactory.CreateConnectorProvider(connection);
            QcConnectorInfo connectorConfig = null;
            string connectorId = connection.ConnectorId;
            // Connections with the same ConnectorId share one entry, which is loaded with the
            // provider of whichever connection asked first.
            if (!this.cache.CacheDictionary.TryGetValue(connectorId, out connectorConfig))
            {
                connectorConfig = this.cache.AddItem(connectorId, () => this.CreateConnectorConfig(connectorProvider, connectorId));
            }
            return connectorConfig;
        }

        private QcConnectorInfo CreateConnectorConfig(IConnectorProvider connectorProvider, string connectorId)
        {
            QcConnectorInfo connectorConfig = connectorProvider.GetConnectorInfoById(connectorId);
                    // Throwing keeps null out of the cache, so a later call for the same id asks
                    // the provider again.
                    if(connectorConfig == null)
                        throw new InvalidOperationException(string.Format("Connector with id '{0}' is not found.", connectorId));
            return connectorConfig;
        }
    }
}
