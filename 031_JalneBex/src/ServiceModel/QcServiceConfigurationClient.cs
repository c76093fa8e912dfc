/*
 * A WCF client for IQcServiceConfiguration. Each method forwards its arguments unchanged to the
 * channel supplied by ClientBase. Four setup calls take a configuration DbConfig and an execution
 * DbConfig, three of them with a shared key string as well. Getters return the current databases,
 * the shared key, information about this service instance and a list of instances. A pair of
 * methods reads and saves the service's logging settings. No state is held here beyond the
 * channel.
 */
using System.ServiceModel;
using JalneBex.ServiceModel.DataContracts.ServiceDb;

namespace JalneBex.ServiceModel
{
    public class QcServiceConfigurationClient : ClientBase<IQcServiceConfiguration>, IQcServiceConfiguration
    {
        /// <summary>
        /// Uses the single default endpoint configured for IQcServiceConfiguration.
        /// </summary>
        public QcServiceConfigurationClient()
        {

        }

        public QcServiceConfigurationClient(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {

        }

        public QcServiceConfigurationClient(string endpointConfigurationName, string remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {

        }

        public QcServiceConfigurationClient(string endpointConfigurationName, EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {

        }

        public QcServiceConfigurationClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {

        }



        #region IQcServiceConfiguration Members

        /// <summary>
        /// In every setup call, the first DbConfig is for the configuration database and the second
        /// for the execution database.
        /// </summary>
        public void CreateDbs(DbConfig configurationDbConfig, DbConfig executionDbConfig)
        {
            base.Channel.CreateDbs(configurationDbConfig, executionDbConfig);
        }

        public void CreateDbsWithSharedKey(DbConfig configurationDbConfig, DbConfig executionDbConfig, string sharedKey)
        {
            base.Channel.CreateDbsWithSharedKey(configurationDbConfig, executionDbConfig, sharedKey);
        }

        public void ShareExistingDbs(DbConfig configurationDbConfig, DbConfig executionDbConfig, string sharedKey)
        {
            base.Channel.ShareExistingDbs(configurationDbConfig, executionDbConfig, sharedKey);
        }

        /// <summary>
        /// overrideSharedKey appears only here among the setup calls and is sent as given.
        /// </summary>
        public void TakeExistingDbs(DbConfig configurationDbConfig, DbConfig executionDbConfig, string sharedKey, bool overrideSharedKey)
        {
            base.Channel.TakeExistingDbs(configurationDbConfig, executionDbConfig, sharedKey, overrideSharedKey);
        }

        public DbConfig GetCurrentConfigurationDb()
        {
            return base.Channel.GetCurrentConfigurationDb();
        }

        public DbConfig GetCurrentExecutionDb()
        {
            return base.Channel.GetCurrentExecutionDb();
        }
        
        public string GetCurrentSharedKey()
        {
            return base.Channel.GetCurrentSharedKey();
        }

        public ServiceInstanceInfo GetServiceInstanceInfo()
        {
            return base.Channel.GetServiceInstanceInfo();
        }

        /// <summary>
        /// Returns an array of ServiceInstanceInfo, whereas GetServiceInstanceInfo returns a single
        /// one.
        /// </summary>
        public ServiceInstanceInfo[] EnumerateServiceInstances()
        {
            return base.Channel.EnumerateServiceInstances();
        }

        /// <summary>
        /// Returns the same ServiceLoggingConfigurationInfo type that SaveServiceConfigurationInfo
        /// takes, so a read, change and save round trip uses one object.
        /// </summary>
        public ServiceLoggingConfigurationInfo GetServiceConfigurationInfo()
        {
            return Channel.GetServiceConfigurationInfo();
        }

        public void SaveServiceConfigurationInfo(ServiceLoggingConfigurationInfo config)
        {
            Channel.SaveServiceConfigurationInfo(config);
        }

        #endregion
    }
}
