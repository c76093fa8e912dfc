/*
 * Builds connection wrappers for a configuration. A connector provider is created per
 * configuration by the factory. The configuration's IsShared flag decides whether the wrapper
 * receives the cached connector pool, which turns pooling on in its Open and Close.
 */
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Server
{
    /// <summary>
    /// The internal tool to create connections.
    /// </summary>
    internal class QcConnectorConnectionProvider: IConnectorConnectionProvider
    {
        #region Properties

        /// <summary>
        /// Produces a connector provider for each configuration passed to GetConnection.
        /// </summary>
        private IConnectorProvidersFactory ConnectorProvidersFactory { get; set; }
        /// <summary>
        /// Only its CachedConnectorsPool is used, and only for shared configurations.
        /// </summary>
        private IConnectionPoolProvider ConnPoolProvider { get; set; }

        #endregion

        #region ctors
        public QcConnectorConnectionProvider( IConnectorProvidersFactory connectorProvidersFactory, IConnectionPoolProvider connPoolProvider)
        {
            ConnectorProvidersFactory = connectorProvidersFactory;

            ConnPoolProvider = connPoolProvider;
        }
        #endregion

        /// <summary>
        /// Creates connector() instance for required configuration.
        /// </summary>
        /// <param name="connConfig">Configuration of connection.</param>
        /// <returns>Requested internal connection provider.</returns>
        public QcConnectorConnection GetConnection( Connection connConfig )
        {
            QcConnectorConnection result = null;

            var connectorProvidersFactory = ConnectorProvidersFactory;
            // A provider is created on every call, so each returned connection has its own
            // provider instance.
            IConnectorProvider internalProvider = connectorProvidersFactory.CreateConnectorProvider( connConfig );

            QcConnectorInfo connector1Info = internalProvider.GetConnectorInfoById( connConfig.ConnectorId );

            // For example, IsShared true gives the wrapper the cached pool, so its Open reuses
            // pooled connectors; false gives null and a private connector per Open.
            IQcConnectorPool connPool = connConfig.IsShared ? ConnPoolProvider.CachedConnectorsPool : null;

            // The wrapper is not opened here; callers must call Open before using it.
            result = new QcConnectorConnection( connConfig, internalProvider, connPool );

            return result;
        }



    }
}
