/*
 * Holds the shared state used while applying password requests: the current rule, target
 * connection and connector, status manager, password configuration and mapping context, all set
 * from outside. The source connection and its connector info are instead looked up on demand from
 * the current Rule and memoized in two dictionaries, so each id is read from configuration once.
 * Rule must be set before SourceConnection is read, and SourceConnectorInfo depends on
 * SourceConnection because it keys on its ConnectorId. Dispose releases the connected-connectors
 * cache created in the constructor.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.MappingStorage;
using Torritix.QuickConnect.Server;
using Torritix.QuickConnect.Server.Execution;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.QcPasswordService.RequestAppliers
{
    internal partial class RequestApplierContext : IDisposable
    {
        public RequestApplierContext()
        {
            this.ConnectedConnectorsCache = new ConnectedConnectorsCache(Providers.QcConnectorConnectionProvider);
        }

        public ConnectedConnectorsCache ConnectedConnectorsCache { get; private set; }

        /// <summary>
        /// The source connection of the current rule, read once per connection id and reused.
        /// </summary>
        public Connection SourceConnection
        {
            get
            {
                return FindOrCreateNew(this.connectionCache, this.Rule.SourceConnectionId, ConfigurationManagers.ConfigManagers.ConnectionConfigManager.GetConnectionById);
            }
        }

        public QcConnectorInfo SourceConnectorInfo
        {
            get
            {
                // Example: two rules whose source connections share connector id X cause only one
                // GetConnectorInfoById call for X.
                return FindOrCreateNew(this.connectorInfoCache, this.SourceConnection.ConnectorId, Providers.LocalConnectorProvider.GetConnectorInfoById);
            }
        }

        public StatusManager.ItemStatusManager<QcPasswordService.StatusManager.ApplyRequestStatus> StatusManager { get; set; }

        public Connection TargetConnection { get; set; }
        
        public QcConnectorInfo TargetConnectorInfo { get; set; }
        
        public IQcConnectorConnection TargetConnector { get; set; }
        
        public Exception TargetConnectorException { get; set; }
        
        public PasswordConfiguration PasswordConfiguration { get; set; }
        
        public PasswordSynchronizationRule Rule { get; set; }
        
        public MappingContext MappingContext { get; set; }

        public void Dispose()
        {
            this.ConnectedConnectorsCache.Dispose();
        }

        /// <summary>
        /// Returns the cached value, or calls factoryFunc once, stores whatever it returns
        /// (including null) and returns it; a null string key makes the dictionary throw.
        /// </summary>
        private static Tvalue FindOrCreateNew<Tkey, Tvalue>(Dictionary<Tkey, Tvalue> dictionary, Tkey key, Func<Tkey, Tvalue> factoryFunc)
        {
            var result = default(Tvalue);
            if (!dictionary.TryGetValue(key, out result))
            {
                result = factoryFunc(key);

                dictionary.Add(key, result);
            }

            return result;
        }

        /// <summary>
        /// Entries are never removed, so they live as long as this context.
        /// </summary>
        private readonly Dictionary<Guid, Connection> connectionCache = new Dictionary<Guid, Connection>();
        private readonly Dictionary<string, QcConnectorInfo> connectorInfoCache = new Dictionary<string, QcConnectorInfo>();
    }
}
