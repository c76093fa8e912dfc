/*
 * Builds WCF proxy clients, each tied to a named endpoint configuration, so each name must be
 * defined in the application's configuration. Every call returns a new client that has not been
 * opened yet, and the caller is responsible for closing it.
 */
using System.ServiceModel;

// ReSharper disable CheckNamespace
namespace JalneBex.ServiceModel
// ReSharper restore CheckNamespace
{
    public static class ClientFactory
    {
        public static QcServiceClient CreateQcServiceClient()
        {
            return new QcServiceClient("OneWayBinding_QcService.IQcService");
        }

        public static QcServiceMonitorClient CreateQcServiceMonitorMonitorClient(IQcServiceMonitorCallback callback)
        {
            // This is the only duplex client here. The InstanceContext wraps the callback so the
            // service can call back into it.
            return new QcServiceMonitorClient(
                new InstanceContext(callback),
                "TwoWayBinding_QcService.IQcServiceMonitor");
        }

        public static QcSyncHistoryClient CreateQcSyncHistoryClient()
        {
            return new QcSyncHistoryClient("OneWayBinding_QcSyncHistory.IQcSyncHistory");
        }

        public static ConnectorProxyClient CreateConnectorProxyClient()
        {
            return new ConnectorProxyClient("OneWayBinding_QcService.IConnectorProxy");
        }

        public static QcServiceConfigurationClient CreateQcServiceConfigurationClient()
        {
            return new QcServiceConfigurationClient("OneWayBinding_QcService.IQcServiceConfiguration");
        }
    }
}
