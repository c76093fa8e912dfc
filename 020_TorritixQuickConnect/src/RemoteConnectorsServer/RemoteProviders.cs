/*
 * Lazily creates one shared RemoteConnectorsProvider on first access, using a check, a lock and a
 * second check, so concurrent first callers end up with the same single instance.
 */
using Torritix.QuickConnect.RemoteConnectorsServer.ConnectorProxy;

namespace Torritix.QuickConnect.RemoteConnectorsServer {
    internal static class RemoteProviders {
        private static IRemoteConnectorsProvider connectorProvider;
        public static IRemoteConnectorsProvider ConnectorProvider {
            get {
                if(connectorProvider == null) {
                    lock(typeof(RemoteConnectorsProvider)) {
                        if(connectorProvider == null) {
                            connectorProvider = new RemoteConnectorsProvider();
                        }
                    }
                }

                return connectorProvider;
            }
        }
    }
}
