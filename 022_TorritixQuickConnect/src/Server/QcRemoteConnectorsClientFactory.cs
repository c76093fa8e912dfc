using System.ServiceModel;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server
{
    /// <summary>
    /// Clients of a remote connectors server (its connectors enumerator and its connector proxy),
    /// addressed and secured from the connection's remote-access parameters.
    /// </summary>
    public class QcRemoteConnectorsClientFactory : IQcRemoteConnectorsClientFactory
    {
        /// <summary>Service path under which the remote connectors server publishes its services.</summary>
        internal const string RemoteConnectorsServicePath = "Torritix.QuickConnect.RemoteConnectorsServer";

        private readonly QcCommunicationProvider communicationProvider;

        public QcRemoteConnectorsClientFactory(QcServiceConnectionParameters connectionParameters)
        {
            communicationProvider = new QcCommunicationProvider(connectionParameters);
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
                instanceContext, communicationProvider,
                (context, binding, address) => new RemoteConnectorProxyClient(context, binding, address),
                "RemoteConnectorProxy", RemoteConnectorsServicePath);
        }
    }
}
