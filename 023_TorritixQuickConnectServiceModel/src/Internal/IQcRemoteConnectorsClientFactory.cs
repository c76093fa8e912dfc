/*
 * Creates clients for the connector enumerator and the remote connector proxy; the proxy client
 * needs a caller-supplied InstanceContext.
 */
namespace Torritix.QuickConnect.ServiceModel.Internal
{
    interface IQcRemoteConnectorsClientFactory
    {
        ClientWrapper<IQcConnectorsEnumeratorService> CreateQcConnectorsEnumeratorServiceClient();

        ClientWrapper<IRemoteConnectorProxy> CreateRemoteConnectorProxyClient(System.ServiceModel.InstanceContext instanceContext);
    }
}
