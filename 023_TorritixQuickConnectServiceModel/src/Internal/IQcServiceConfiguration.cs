// File : IQcServiceConfiguration.cs
// Desc : QC Service Configuration Interface Definition

using System.ServiceModel;


namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// QC service configuration service contract.
    /// </summary>
    [ServiceContract(
        Namespace = "QuickConnect")]
    public interface IQcServiceConfiguration
    {
        /// <summary>
        /// Creates new configuration and execution databases.
        /// </summary>
        /// <param name="configurationDbConfig">The configuration database configuration parameters.</param>
        /// <param name="executionDbConfig">The execution database configuration parameters.</param>

        [OperationContract]
        void CreateDbs(DbConfig configurationDbConfig, DbConfig executionDbConfig);

        /// <summary>
        /// Creates new configuration and execution databases.
        /// </summary>
        /// <param name="configurationDbConfig">The configuration database configuration parameters.</param>
        /// <param name="executionDbConfig">The execution database configuration parameters.</param>
        /// <param name="sharedKey">Custom key of an encrypted connection.
        ///     In the newly created databases or in the existing databases.</param>
        [OperationContract]
        void CreateDbsWithSharedKey(DbConfig configurationDbConfig, DbConfig executionDbConfig, string sharedKey);
        
        /// <summary>
        /// Connects to existing configuration and execution databases.
        /// </summary>
        /// <param name="configurationDbConfig">The configuration database configuration parameters.</param>
        /// <param name="executionDbConfig">The execution database configuration parameters.</param>
        /// <param name="sharedKey">Custom key of an encrypted connection.
        ///     In the newly created databases or in the existing databases.</param>
        [OperationContract]
        void ShareExistingDbs(DbConfig configurationDbConfig, DbConfig executionDbConfig, string sharedKey);

        /// <summary>
        /// Connects to existing configuration and execution databases.
        /// </summary>
        /// <param name="configurationDbConfig">The configuration database configuration parameters.</param>
        /// <param name="executionDbConfig">The execution database configuration parameters.</param>
        /// <param name="sharedKey">Custom key of an encrypted connection.
        ///     In the newly created databases or in the existing databases.</param>
        /// <param name="overrideSharedKey">Indicates whether to override an existing shared key in the configuration database.</param>
        [OperationContract]
        void TakeExistingDbs(DbConfig configurationDbConfig, DbConfig executionDbConfig, string sharedKey, bool overrideSharedKey);

        /// <summary>
        /// Gets configuration parameters for the current configuration database.
        /// </summary>
        /// <returns>The configuration parameters of the configuration database or null 
        ///     if an error has occurred during the configuration parameters retrieval.</returns>
        [OperationContract]
        DbConfig GetCurrentConfigurationDb();

        /// <summary>
        /// Gets configuration parameters for the current execution database.
        /// </summary>
        /// <returns>The configuration parameters of the execution database or null 
        ///     if an error has occurred during the configuration parameters retrieval.</returns>
        [OperationContract]
        DbConfig GetCurrentExecutionDb();

        /// <summary>
        /// Gets the shared key of an encrypted connection from the configuration database.
        /// </summary>
        [OperationContract]
        string GetCurrentSharedKey();

        /// <summary>
        /// Gets the service instance information.
        /// </summary>
        [OperationContract]
        ServiceInstanceInfo GetServiceInstanceInfo();

        /// <summary>
        /// Retrieves the current NLog configuration.
        /// </summary>
        /// <returns>Current NLog configuration.</returns>
        [OperationContract]
        ServiceLoggingConfigurationInfo GetServiceConfigurationInfo();

        /// <summary>
        /// Saves the NLog configuration.
        /// </summary>
        /// <param name="config">The NLog configuration to set.</param>
        [OperationContract]
        void SaveServiceConfigurationInfo(ServiceLoggingConfigurationInfo config);

        /// <summary>
        /// Returns information on the service instances that can be listed through this service.
        /// </summary>
        [OperationContract]
        ServiceInstanceInfo[] EnumerateServiceInstances();
    }
}
