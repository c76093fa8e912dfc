/*
 * Builds WCF client proxies by passing a fixed endpoint configuration name to each client's
 * constructor, so the application configuration must contain a matching endpoint entry or
 * construction fails. Two methods take a callback object and wrap it in an InstanceContext, which
 * a duplex client needs so the service can call back into the caller. The rest create plain
 * request/reply clients with no shared state between calls.
 */
using System.ServiceModel;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
	public static class ClientFactory
	{
		public static QcServiceClient CreateQcServiceClient()
		{
			return new QcServiceClient("OneWayBinding_QcService.IQcService");
		}

		/// <summary>
		/// The caller's callback object becomes the client's InstanceContext, so its methods
		/// receive messages pushed by the service on this channel.
		/// </summary>
		public static QcServiceMonitorClient CreateQcServiceMonitorMonitorClient(IQcServiceMonitorCallback callback)
		{
			return new QcServiceMonitorClient(new InstanceContext(callback), "TwoWayBinding_QcService.IQcServiceMonitor");
		}

		public static QcSyncHistoryClient CreateQcSyncHistoryClient()
		{
			return new QcSyncHistoryClient("OneWayBinding_QcSyncHistory.IQcSyncHistory");
		}

		public static QcConnectorsEnumeratorServiceClient CreateQcConnectorsEnumeratorServiceClient()
		{
			return new QcConnectorsEnumeratorServiceClient("OneWayBinding_QcConnectorsEnumerator.IQcConnectorsEnumeratorService");
		}

		public static ConnectorProxyClient CreateConnectorProxyClient()
		{
			return new ConnectorProxyClient("OneWayBinding_QcService.IConnectorProxy");
		}

		/// <summary>
		/// Same duplex pattern as above: callback replies arrive on the supplied object.
		/// </summary>
		public static RemoteConnectorProxyClient CreateRemoteConnectorProxyClient(IConnectorProxyReferenceAttributesCallback callback)
		{
			return new RemoteConnectorProxyClient(new InstanceContext(callback), "TwoWayBinding_RemoteConnectors.IRemoteConnectorProxy");
		}

		public static QcServiceConfigurationClient CreateQcServiceConfigurationClient()
		{
			return new QcServiceConfigurationClient("OneWayBinding_QcService.IQcServiceConfiguration");
		}

		public static QcServiceHostConfigurationClient CreateQcServiceHostConfigurationClient()
		{
			return new QcServiceHostConfigurationClient("NetNamedPipeBinding_QcService.IQcServiceHostConfiguration");
		}

	}
}
