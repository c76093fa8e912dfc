/*
 * Creates client objects for the service contracts: most are returned wrapped in ClientWrapper,
 * while the sync history manager, execution monitor and rollback manager come back as manager
 * interfaces.
 */
namespace Torritix.QuickConnect.ServiceModel.Internal
{
    interface IQcClientManagersFactory
    {
        ClientWrapper<IQcService> CreateQcServiceClient();

        ClientWrapper<IConnectorProxy> CreateConnectorProxyClient();

        IQcSyncHistoryManager GetQCSyncHistoryManager();

        IQcExecutionMonitor CreateExecutionMonitor();

        IQcRollbackManager CreateRollbackManager();

        ClientWrapper<IQcServiceConfiguration> CreateQcServiceConfigurationClient();

        ClientWrapper<IQcPasswordService> CreateQcPasswordServiceClient();

        ClientWrapper<IConnectionCache> CreateQcConnectionCacheClient();
    }
}
