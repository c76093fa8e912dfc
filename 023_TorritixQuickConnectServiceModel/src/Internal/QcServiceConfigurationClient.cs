// WCF client proxy of IQcServiceConfiguration: every operation forwards to the channel.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    public class QcServiceConfigurationClient : ClientBase<IQcServiceConfiguration>, IQcServiceConfiguration
    {
        public QcServiceConfigurationClient(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {
        }

        public QcServiceConfigurationClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public void CreateDbs(DbConfig configurationDbConfig, DbConfig executionDbConfig)
        {
            Channel.CreateDbs(configurationDbConfig, executionDbConfig);
        }

        public void CreateDbsWithSharedKey(DbConfig configurationDbConfig, DbConfig executionDbConfig, string sharedKey)
        {
            Channel.CreateDbsWithSharedKey(configurationDbConfig, executionDbConfig, sharedKey);
        }

        public void ShareExistingDbs(DbConfig configurationDbConfig, DbConfig executionDbConfig, string sharedKey)
        {
            Channel.ShareExistingDbs(configurationDbConfig, executionDbConfig, sharedKey);
        }

        public void TakeExistingDbs(DbConfig configurationDbConfig, DbConfig executionDbConfig, string sharedKey, bool overrideSharedKey)
        {
            Channel.TakeExistingDbs(configurationDbConfig, executionDbConfig, sharedKey, overrideSharedKey);
        }

        public DbConfig GetCurrentConfigurationDb()
        {
            return Channel.GetCurrentConfigurationDb();
        }

        public DbConfig GetCurrentExecutionDb()
        {
            return Channel.GetCurrentExecutionDb();
        }

        public string GetCurrentSharedKey()
        {
            return Channel.GetCurrentSharedKey();
        }

        public ServiceInstanceInfo GetServiceInstanceInfo()
        {
            return Channel.GetServiceInstanceInfo();
        }

        public ServiceLoggingConfigurationInfo GetServiceConfigurationInfo()
        {
            return Channel.GetServiceConfigurationInfo();
        }

        public void SaveServiceConfigurationInfo(ServiceLoggingConfigurationInfo config)
        {
            Channel.SaveServiceConfigurationInfo(config);
        }

        public ServiceInstanceInfo[] EnumerateServiceInstances()
        {
            return Channel.EnumerateServiceInstances();
        }
    }
}
