/*
 * Picks the connector provider for a connection: a RemoteConnectorsProvider built from that
 * connection when UseRemoteConnector is set, otherwise a ConnectorProvider made with no arguments.
 * Each call returns a new provider.
 */
namespace Torritix.QuickConnect.Server
{
    using Torritix.QuickConnect.ServiceModel.Internal;

    internal class ConnectorProvidersFactory : IConnectorProvidersFactory
    {
        public IConnectorProvider CreateConnectorProvider(Connection connConfig)
        {
            bool useRemoteConnector = connConfig.UseRemoteConnector;

            if (useRemoteConnector)
            { 
                return CreateRemoteConnectorProvider(connConfig); 
            }

            return CreateLocalConnectorProvider();
        }

        private IConnectorProvider CreateLocalConnectorProvider()
        {
            return new ConnectorProvider();
        }

        /// <summary>
        /// Only the remote provider receives the connection; the local one is built without any
        /// configuration.
        /// </summary>
        private IConnectorProvider CreateRemoteConnectorProvider(Connection connConfig)
        {
            return new RemoteConnectorsProvider(connConfig);
        }
    }
}
