using System.ServiceModel;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// Creates the clients of the service's endpoints for one QcService: each with the binding,
    /// address and credentials that its connection parameters call for.
    /// </summary>
    internal class QcClientManagersFactory : IQcClientManagersFactory
    {
        /// <summary>
        /// The path under which the service hosts its endpoints.
        /// </summary>
        private const string ServicePath = "Torritix.QuickConnect.Server";

        private readonly QcServiceConnectionParameters connectionParameters;
        private readonly QcCommunicationProvider communicationProvider;

        public QcClientManagersFactory(QcServiceConnectionParameters connectionParameters)
        {
            this.connectionParameters = connectionParameters;
            this.communicationProvider = new QcCommunicationProvider(connectionParameters);
        }

        public ClientWrapper<IQcService> CreateQcServiceClient()
        {
            return CommunicationUtils.CreateConfiguredClient<IQcService, QcServiceClient>(
                communicationProvider, (binding, address) => new QcServiceClient(binding, address), "QcService", ServicePath);
        }

        public ClientWrapper<IConnectorProxy> CreateConnectorProxyClient()
        {
            return CommunicationUtils.CreateConfiguredClient<IConnectorProxy, ConnectorProxyClient>(
                communicationProvider, (binding, address) => new ConnectorProxyClient(binding, address), "ConnectorProxy", ServicePath);
        }

        public IQcSyncHistoryManager GetQCSyncHistoryManager()
        {
            return new RemoteQcSyncHistoryManager(() => CommunicationUtils.CreateConfiguredClient<IQcSyncHistory, QcSyncHistoryClient>(
                communicationProvider, (binding, address) => new QcSyncHistoryClient(binding, address), "QcSyncHistory", ServicePath));
        }

        public IQcExecutionMonitor CreateExecutionMonitor()
        {
            return new QcExecutionMonitor(callback => CommunicationUtils.CreateConfiguredClientImpl<IQcServiceMonitor, QcServiceMonitorClient>(
                new InstanceContext(callback), communicationProvider,
                (context, binding, address) => new QcServiceMonitorClient(context, binding, address), "QcServiceMonitor", ServicePath));
        }

        public IQcRollbackManager CreateRollbackManager()
        {
            return new QcRollbackManager(connectionParameters);
        }

        public ClientWrapper<IQcServiceConfiguration> CreateQcServiceConfigurationClient()
        {
            return CommunicationUtils.CreateConfiguredClient<IQcServiceConfiguration, QcServiceConfigurationClient>(
                communicationProvider, (binding, address) => new QcServiceConfigurationClient(binding, address), "QcServiceConfiguration", ServicePath);
        }

        public ClientWrapper<IQcPasswordService> CreateQcPasswordServiceClient()
        {
            return CommunicationUtils.CreateConfiguredClient<IQcPasswordService, QcPasswordServiceClient>(
                communicationProvider, (binding, address) => new QcPasswordServiceClient(binding, address), "QcPasswordService", ServicePath);
        }

        public ClientWrapper<IConnectionCache> CreateQcConnectionCacheClient()
        {
            return CommunicationUtils.CreateConfiguredClient<IConnectionCache, QcConnectionCacheClient>(
                communicationProvider, (binding, address) => new QcConnectionCacheClient(binding, address), "QcConnectionCache", ServicePath);
        }
    }
}
