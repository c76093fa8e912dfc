using System;
using System.Reflection;
using Torritix.QuickConnect.ServerCommon;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.RemoteConnectorsServer.ConnectorProxy {
    /// <summary>
    /// Serves the connectors installed beside the host (one sub-folder per connector, each with its
    /// ConnectorConfig.xml, as the connectors enumerator lists them). The host's domain probes
    /// those sub-folders, so the connector assembly loads by its name.
    /// </summary>
    public class RemoteConnectorsProvider : IRemoteConnectorsProvider {
        private readonly IConnectorInfoProvider connectorInfoProvider;

        public RemoteConnectorsProvider() : this(new ConnectorInfoProvider()) {
        }

        public RemoteConnectorsProvider(IConnectorInfoProvider connectorInfoProvider) {
            this.connectorInfoProvider = connectorInfoProvider;
        }

        public IRemoteConnector GetConnectorById(string connectorId) {
            var info = connectorInfoProvider.GetConnectorInfoById(connectorId);
            var type = Assembly.Load(info.ImplementationDll).GetType(info.ImplementationType, true);
            var connector = Activator.CreateInstance(type) as IConnect;
            if(connector == null) {
                throw new InvalidOperationException(string.Format("Connector '{0}' does not implement IConnect", connectorId));
            }

            return new RemoteConnector(connector);
        }
    }
}
