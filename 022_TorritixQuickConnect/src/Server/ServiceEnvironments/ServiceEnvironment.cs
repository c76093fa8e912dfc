/*
 * Keeps one process-wide instance that lazily loads and caches the service's identity, its
 * database-held shared key and replication group, and tracks whether the database is available.
 * The static constructor builds the instance and hands SetDbIsAvailable to
 * Managers.ServiceEnvironmentConfigurator, so availability is reported from outside and announced
 * through DbStateChanged. SharedEncryption depends on EncryptedSharedKey, which needs the database
 * reported available and a non-empty ServiceId from ServiceInstanceInfo. Logging levels and the
 * net.tcp port are read from and written to the configuration file the application domain was set
 * up with, on every call.
 */
using System;
using System.ServiceModel;

using Torritix.QuickConnect.ConfigurationManagers;
using Torritix.QuickConnect.Server;
using NLog;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.Common.Tools;
using Torritix.QuickConnect.ServerCommon.Properties;

namespace Torritix.QuickConnect.Server.ServiceEnvironments
{
    /// <summary>
    /// Provides Wayback service enviroment for all service worker processes and management services.
    /// </summary>
    internal class ServiceEnvironment
    {
        private static Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// ServiceEnvironment singleton instance
        /// </summary>
        public static ServiceEnvironment Instance { get; private set; }

        private ServiceEnvironment()
        {
            // The domain's configuration file is the host executable's (QuickConnectServerRunner hands
            // it on); the process's main module is the runtime itself under Mono, not the host.
            AppConfigHelper = AppConfigHelper.CreateAppConfigHelperForConfigFile(GetCurrentProcessConfigFilePath());
            // Until the setter registered in the static constructor reports otherwise, the
            // database counts as unavailable, so EncryptedSharedKey throws.
            DbIsAvailable = false;
            DbNotAvailableMessage = string.Empty;
        }

        /// <summary>
        /// Runs before the first use of any static member; Instance must exist before its method is
        /// handed out as the availability setter.
        /// </summary>
        static ServiceEnvironment()
        {
            Instance = new ServiceEnvironment();

            Managers.ServiceEnvironmentConfigurator.DbAvailableSetter = Instance.SetDbIsAvailable;
        }

        /// <summary>
        /// Has no body; calling it still makes the static constructor run, so Instance exists and
        /// the setter is registered from that point.
        /// </summary>
        public static void Initialize()
        {
        }

        /// <summary>
        /// Bound to the domain's configuration file in the constructor; the event-log level and
        /// port reads and writes go through it.
        /// </summary>
        internal AppConfigHelper AppConfigHelper { get; set; }

        /// <summary>Indicates whether Wayback DB is available.</summary>
        /// <value><c>true</c> if [DB is available]; otherwise, <c>false</c>.</value>
        public bool DbIsAvailable { get; private set; }

        /// <summary>Gets  message with DB is not available reason.</summary>
        public string DbNotAvailableMessage { get; private set; }

        /// <summary>
        /// Raised with no arguments after both DbIsAvailable and DbNotAvailableMessage have been
        /// updated; handlers read them from the instance.
        /// </summary>
        public event Action DbStateChanged;

        #region EncryptedSharedKey

        /// <summary>Gets encrypted shared key string.
        /// If there is no SharedKey in DB will generate and save new SharedKey.
        /// </summary>
        public string EncryptedSharedKey
        {
            get
            {
                // Loaded once; a null result from the database manager leaves the field null, so
                // the next get queries again.
                if (encryptedSharedKey == null)
                {
                    // The database check comes first, then the service id, which may itself read
                    // or create the stored instance id.
                    if (!DbIsAvailable)
                    {
                        throw new ApplicationException(ErrorStrings.SharedKeyNotAvailableWithoutDb);
                    }
                    if (ServiceId == Guid.Empty)
                    {
                        throw new ApplicationException(ErrorStrings.SharedKeyNotAvailableWithoutServiceId);
                    }
                    encryptedSharedKey = ConfigManagers.DbConfigurationManager.GetSharedKeyForServiceInstance(ServiceId);
                }
                return encryptedSharedKey;
            }
        }

        private string encryptedSharedKey = null;

        #endregion

        #region SharedEncryption

        /// <summary>Gets shared encryption for passwords encryption\decryption.</summary>
        public Encryption SharedEncryption
        {
            get
            {
                // Built once per instance; later calls return the cached object even if
                // Encryption.SharedEncryption is reset elsewhere.
                if (sharedEncryption == null)
                {                    
                    // Reading the property here loads encryptedSharedKey, which the next step uses
                    // directly; an empty key is rejected.
                    if (string.IsNullOrEmpty(EncryptedSharedKey))
                    {
                        throw new ApplicationException(ErrorStrings.SharedEncryptionNotAvailableWithoutSharedKey);
                    }                    
                    // The stored key is decrypted with the local encryption, turned into an
                    // algorithm, and installed as the process-wide shared encryption, replacing
                    // any previous one.
                    Encryption.ResetSharedEncryption(
                        AlgorithmFactory.CreateFromString(Encryption.LocalEncryption.DecryptFromBase64String(encryptedSharedKey)));
                    sharedEncryption = Encryption.SharedEncryption;
                }
                return sharedEncryption;
            }
        }

        private Encryption sharedEncryption = null;

        #endregion

        #region ServiceInstanceId and ReplicationGroupId

        /// <summary>Gets local service instance info.</summary>
        public ServiceInstanceInfo ServiceInstanceInfo
        {
            get
            {
                if (serviceInstanceInfo == null)
                {
                    serviceInstanceInfo = GetCurrentInstanceInfo();
                }
                return serviceInstanceInfo;
            }
        }

        /// <summary>Gets local service instance id.</summary>
        public Guid ServiceId
        {
            get { return ServiceInstanceInfo.ServiceId; }
        }

        private ServiceInstanceInfo serviceInstanceInfo = null;

        private Guid replicationGroupId = Guid.Empty;

        /// <summary>Gets local service Replication Group id.</summary>
        public Guid ReplicationGroupId
        {
            get
            {
                // Guid.Empty means not loaded yet; if the database returns Guid.Empty, every get
                // queries it again.
                if (replicationGroupId == Guid.Empty)
                {
                    replicationGroupId = ConfigManagers.DbConfigurationManager.GetReplicationGroupId();
                }
                return replicationGroupId;
            }
        }

        /// <summary>
        /// Returns the stored instance id, or when none is stored a new one that is saved through
        /// RegistrySettingsManager before being returned.
        /// </summary>
        private Guid GetOrCreateCurrentInstanceId()
        {
            var result = Managers.RegistrySettingsManager.ReadServiceInstanceId();
            if (result == Guid.Empty)
            {
                result = Guid.NewGuid();
                Managers.RegistrySettingsManager.SaveServiceInstanceId(result);
            }
            return result;
        }

        /// <summary>
        /// Called once by the ServiceInstanceInfo getter; the FQDN and version are captured at that
        /// moment and not refreshed.
        /// </summary>
        private ServiceInstanceInfo GetCurrentInstanceInfo()
        {
            return new ServiceInstanceInfo
                                   {
                                       ComputerName = EnvironmentInformation.GetFQDN(),
                                       ServiceId = GetOrCreateCurrentInstanceId(),
                                       ServiceVersion = Torritix.QuickConnect.SolutionWideGlobals.ProductVersionWithBuildAndRevisionNumber,
                                   };

        }

        #endregion

        #region Logging configuration

        /// <summary>Gets Wayback service configuration info.</summary>
        public ServiceLoggingConfigurationInfo GetServiceConfigurationInfo()
        {
            // File log level and path come from the NLog section of the configuration file;
            // logFileName is filled by the out parameter.
            var configFilePath = GetCurrentProcessConfigFilePath();
            string logFileName;
            LogLevel logLevel = NLogConfigHelper.ReadFileLogLevelAndPath(configFilePath, out logFileName);
            int eventLogLevel = AppConfigHelper.ReadEventLogLevel();

            var serviceConfigurationInfo = new ServiceLoggingConfigurationInfo
            {
                FileLogLevel = logLevel.ToString(),
                LogPath = logFileName,
                EventLogLevel = eventLogLevel
            };
            return serviceConfigurationInfo;
        }

        /// <summary>Saves Wayback service config into config file.</summary>
        public void SaveServiceConfigurationInfo(ServiceLoggingConfigurationInfo config)
        {
            var configFilePath = GetCurrentProcessConfigFilePath();
            // Both writes run before the result is checked, so a failed NLog write does not stop
            // the event-log level from being written.
            bool fileWriteResult = NLogConfigHelper.WriteFileLogLevel(configFilePath, LogLevel.FromString(config.FileLogLevel), config.LogPath);

            bool eventWriteResult = AppConfigHelper.WriteEventLogLevel(config.EventLogLevel);

            // A failure is only logged at Info level; the method neither throws nor returns a
            // result, so callers cannot tell it failed.
            if (fileWriteResult && eventWriteResult)
            {
                log.Info("Service configuration saved(Nlog level = {0}, NLog path = {1}, Eventlog level = {2}", config.FileLogLevel, config.LogPath,
                    config.EventLogLevel);
            }
            else
            {
                log.Info(
                    "Couldn't save service configuration (Nlog level = {0}, NLog path = {1}, Eventlog level = {2}",
                    config.FileLogLevel, config.LogPath, config.EventLogLevel);
            }
        }

        #endregion

        #region QC WPF settings
        /// <summary>
        /// Read from configuration on every access, not cached; null means no port is set, and
        /// NetTcpBindingCustomizer then leaves endpoint ports unchanged.
        /// </summary>
        public int? NetTcpBindingPort 
        {
            get { return AppConfigHelper.ReadNetTcpBindingPort(); }
        }

        /// <summary>
        /// Writes the setting only; a host picks it up when NetTcpBindingCustomizer next runs on
        /// it.
        /// </summary>
        public void SetNetTcpBindingPort(int? port)
        {
            AppConfigHelper.WriteNetTcpBindingPortConfig(port);
        }
        #endregion

        #region MISC
        /// <summary>
        /// Called through Managers.ServiceEnvironmentConfigurator. Cached key, encryption and ids
        /// are not cleared here, so a change of database state does not reload them.
        /// </summary>
        private void SetDbIsAvailable(bool available, string message)
        {
            DbIsAvailable = available;
            DbNotAvailableMessage = message;
            // The handler is copied first so that a subscriber removed between the null check and
            // the call cannot cause a null reference.
            var handler = DbStateChanged;
            if (handler != null)
            {
                handler();
            }
        }
        
        private static string GetCurrentProcessConfigFilePath()
        {
            // The host executable's config, which this domain was set up with even when this
            // assembly is loaded from elsewhere.
            return AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
        }
        #endregion
    }
}
