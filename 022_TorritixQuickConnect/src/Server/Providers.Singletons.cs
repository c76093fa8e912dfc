/*
 * Holds lazily created, process-wide provider instances for connector access, each built by
 * double-checked locking on first read. The connection provider is assembled from the providers
 * factory and a connection pool provider, both resolved through this class. Reading
 * QcConnectorConnectionProvider can therefore create all three objects. LocalConnectorProvider
 * stands alone and shares no state with them.
 */
using Torritix.QuickConnect.Server.Execution;

namespace Torritix.QuickConnect.Server
{
    /// <summary>
    /// Contains singletons of Providers.
    /// </summary>
    internal static class Providers
    {
        private static ConnectorProvider connectorProvider;
        private static QcConnectorConnectionProvider connectorConnectionProvider;
        private static ConnectionPoolProvider connectionPoolProvider;
        private static ConnectorProvidersFactory connectorProvidersFactory;


        /// <summary>
        /// Gets an instance of the ConnectorProvider class.
        /// </summary>
        public static IConnectorProvider LocalConnectorProvider
        {
            get
            {
                // Outer check skips the lock once the provider exists. The inner check stops a
                // second thread that also saw null from building another instance.
                if (connectorProvider == null)
                {
                    lock (typeof(ConnectorProvider))
                    {
                        if (connectorProvider == null)
                        {
                            connectorProvider = new ConnectorProvider();
                        }
                    }
                }
                return connectorProvider;
            }
        }


        /// <summary>
        /// Gets an instance of the QcConnectorConnectionProvider class.
        /// </summary>
        public static IConnectorConnectionProvider QcConnectorConnectionProvider
        {
            get
            {
                if (connectorConnectionProvider == null)
                {
                    lock (typeof (QcConnectorConnectionProvider))
                    {
                        if (connectorConnectionProvider == null)
                        {
                            // Both constructor arguments are read through the properties below, so
                            // the factory and pool are created here if needed and stay shared with
                            // any other reader of ConnectorProvidersFactory.
                            connectorConnectionProvider = new QcConnectorConnectionProvider(ConnectorProvidersFactory,
                                                                                            ConnectionPoolProvider);
                        }
                    }
                }
                return connectorConnectionProvider;
            }
        }


        public static IConnectorProvidersFactory ConnectorProvidersFactory
        {
            get
            {
                if (connectorProvidersFactory == null)
                {
                    lock (typeof (ConnectorProvidersFactory))
                    {
                        if (connectorProvidersFactory == null)
                        {
                            connectorProvidersFactory = new ConnectorProvidersFactory();
                        }
                    }
                }
                return connectorProvidersFactory;
            }
        }


        /// <summary>
        /// Private, so outside this class the pool provider is reachable only through the
        /// connection provider that was built with it.
        /// </summary>
        private static IConnectionPoolProvider ConnectionPoolProvider
        {
            get
            {
                if (connectionPoolProvider == null)
                {
                    lock (typeof (ConnectionPoolProvider))
                    {
                        if (connectionPoolProvider == null)
                        {
                            connectionPoolProvider = new ConnectionPoolProvider();
                        }
                    }
                }
                return connectionPoolProvider;
            }
        }
    }
}
