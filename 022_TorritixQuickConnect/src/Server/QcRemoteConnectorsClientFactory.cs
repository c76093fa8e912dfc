using System.ServiceModel;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server
{
    /// <summary>
    /// Clients of a remote connectors server (its connectors enumerator and its connector proxy),
    /// addressed and secured from the connection's remote-access parameters. The enumerator
    /// listens on the given port and the connector proxy on the next one: two service hosts
    /// can't share a net.tcp port under Mono (the remote host's App.config: 8080 and 8081).
    /// </summary>
    public class QcRemoteConnectorsClientFactory : IQcRemoteConnectorsClientFactory
    {
        /// <summary>Service path under which the remote connectors server publishes its services.</summary>
        internal const string RemoteConnectorsServicePath = "Torritix.QuickConnect.RemoteConnectorsServer";

        private readonly QcCommunicationProvider communicationProvider;
        private readonly QcCommunicationProvider proxyCommunicationProvider;

        public QcRemoteConnectorsClientFactory(QcServiceConnectionParameters connectionParameters)
        {
            communicationProvider = new QcCommunicationProvider(connectionParameters);
            var p = connectionParameters;
            proxyCommunicationProvider = new QcCommunicationProvider(new QcServiceConnectionParameters(
                p.ServerName, p.Port + 1, p.Upn, p.UserName, p.UserPassword, p.ConnectionName));
        }

        public ClientWrapper<IQcConnectorsEnumeratorService> CreateQcConnectorsEnumeratorServiceClient()
        {
            return CommunicationUtils.CreateConfiguredClient<IQcConnectorsEnumeratorService, QcConnectorsEnumeratorServiceClient>(
                communicationProvider, (binding, address) => new QcConnectorsEnumeratorServiceClient(binding, address),
                "QcConnectorsEnumerator", RemoteConnectorsServicePath);
        }

        public ClientWrapper<IRemoteConnectorProxy> CreateRemoteConnectorProxyClient(InstanceContext instanceContext)
        {
            return CommunicationUtils.CreateConfiguredClient<IRemoteConnectorProxy, RemoteConnectorProxyClient>(
                instanceContext, proxyCommunicationProvider,
                (context, binding, address) => new RemoteConnectorProxyClient(context, binding, address),
                "RemoteConnectorProxy", RemoteConnectorsServicePath);
        }
    }
}
