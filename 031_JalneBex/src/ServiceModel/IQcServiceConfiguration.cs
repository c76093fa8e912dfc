/*
 * Declares WCF operations for setting up the configuration and execution databases of a service
 * instance, reading back the databases, shared key and instances in use, and reading and saving
 * logging settings. The four set-up calls all take both DbConfig values together, three of them
 * with a shared key.
 */
using System.ServiceModel;
using JalneBex.ServiceModel.DataContracts;
using JalneBex.ServiceModel.DataContracts.ServiceDb;

namespace JalneBex.ServiceModel
{
    /// <summary>
    /// No SessionMode is set, so it defaults to Allowed and, unlike IQcService, this contract also
    /// works over bindings without sessions.
    /// </summary>
    [ServiceContract(Namespace = "QcService.IQcServiceConfiguration")]
    public interface IQcServiceConfiguration
    {
        #region Storage management

        [OperationContract]
        void CreateDbs(DbConfig configurationDbConfig, DbConfig executionDbConfig);

        [OperationContract]
        void CreateDbsWithSharedKey(DbConfig configurationDbConfig, DbConfig executionDbConfig, string sharedKey);

        [OperationContract]
        void ShareExistingDbs(DbConfig configurationDbConfig, DbConfig executionDbConfig, string sharedKey);

        [OperationContract]
        void TakeExistingDbs(DbConfig configurationDbConfig, DbConfig executionDbConfig, string sharedKey, bool overrideSharedKey);

        [OperationContract]
        DbConfig GetCurrentConfigurationDb();

        [OperationContract]
        DbConfig GetCurrentExecutionDb();

        [OperationContract]
        string GetCurrentSharedKey();

        [OperationContract]
        ServiceInstanceInfo GetServiceInstanceInfo();

        [OperationContract]
        ServiceInstanceInfo[] EnumerateServiceInstances();
        #endregion

        #region Logging
        [OperationContract]
        ServiceLoggingConfigurationInfo GetServiceConfigurationInfo();

        [OperationContract]
        void SaveServiceConfigurationInfo(ServiceLoggingConfigurationInfo config);
        
        #endregion
    }
}
