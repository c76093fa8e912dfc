using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.ServiceModel;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.ServiceModelPublic;
using static Torritix.QuickConnect.ConfigurationManagers.ConfigManagers;
using Torritix.QuickConnect.Common;
using NLog;
using Torritix.QuickConnect.EventLogging;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using Torritix.QuickConnect.QcProjects;
using static Torritix.QuickConnect.Server.Managers;
using Torritix.QuickConnect.Server.QC53Compatibility;
using Torritix.QuickConnect.Server.ServiceEnvironments;
using Torritix.QuickConnect.ServerCommon.Exceptions;
using Torritix.QuickConnect.ServerCommon.Properties;

namespace Torritix.QuickConnect.Server
{
    /// <summary>
    /// Class providing interface for UI-driven directory browsing
    /// </summary>
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.PerSession,
        ConcurrencyMode = ConcurrencyMode.Single)]
    internal class QCObjectsReaderService : ChannelBasedService, Torritix.QuickConnect.ServiceModelPublic.IQCObjectsReaderContract
    {
        /// <summary>
        /// Sessions are per client and single-threaded, so calls from one client on its channels
        /// never overlap.
        /// </summary>
        private static readonly NLog.Logger log = LogManager.GetCurrentClassLogger();

        #region IQCObjectsReaderContract Members

        /// <summary>
        /// Create channel for accessing list of objects of specific type from data space
        /// </summary>
        /// <param name="connectionName">Connector name</param>
        /// <param name="objectType">Object type name requested from connection space</param>
        /// <param name="filter">Filtering to be implemented</param>
        public Guid CreateObjectsChannel(string connectionName, string objectType, FilterForObjects filter)
        {
            // The returned id must be passed to GetObjectsPage until an empty page is returned.
            return ChannelManager.CreateChannel(Managers.QcConnectorSpaceReader.GetObjects(connectionName, objectType, filter));
        }

        /// <summary>
        /// Create channel for accessing list of mapped object pairs that current object has.
        /// </summary>
        /// <param name="qcObjectEntry"></param>
        /// <returns></returns>
        public Guid CreateMappedObjectsChannel(QCObjectEntry qcObjectEntry)
        {
            // The mapped-objects channel is created with the extra argument 10, which the objects
            // channel does not pass.
            return ChannelManager.CreateChannel(Managers.QcMappingStorageReader.GetMappedObjects(qcObjectEntry), 10);
        }

        /// <summary>
        /// Read up to the specific size from the objects channel
        /// </summary>
        /// <param name="channelId">ID of object channel</param>
        /// <param name="pageSize">Number of object to read from the channel</param>
        /// <returns>List of up to pageSize objects</returns>
        public IList<QCObjectEntry> GetObjectsPage(Guid channelId, int pageSize)
        {
            // Returns at most pageSize items from the current position of the channel. Later calls
            // continue from where this one stopped.
            return ChannelManager.GetNextItems<QCObjectEntry>(channelId, pageSize);
        }

        /// <summary>
        /// Read up to the specific size from the mapped objects channel
        /// </summary>
        /// <param name="channelId">ID of object channel</param>
        /// <param name="pageSize">Number of object to read from the channel</param>
        /// <returns>List of up to pageSize objects</returns>
        public IList<QCObjectEntry> GetMappedObjectsPage(Guid channelId, int pageSize)
        {
            return ChannelManager.GetNextItems<QCObjectEntry>(channelId, pageSize);
        }

        #endregion
        #region IPowerShellSyncHistoryContract Members

        public bool MapObjects(QCObjectEntry obj1, QCObjectEntry obj2, out string errorMessage)
        {
            return Managers.QcMappingStorageReader.MapObjects(obj1, obj2, out errorMessage);
        }

        public bool UnmapObjects(QCObjectEntry obj1, QCObjectEntry obj2, out string errorMessage)
        {
            return Managers.QcMappingStorageReader.UnmapObjects(obj1, obj2, out errorMessage);
        }

        /// <summary>
        /// Dispose channel with list of mapped objects..
        /// </summary>
        /// <param name="channelId">Id of the channel</param>
        /// <returns>True - channel was disposed, false - there is no such channel</returns>
        public bool CloseSyncHistoryChannel(Guid channelId)
        {
            // Returns false when no channel has this id, so closing a channel twice is harmless.
            return ChannelManager.DisposeChannel(channelId);
        }

        #endregion
    }
}

namespace Torritix.QuickConnect.Server
{
    using System.Linq;
    using static Torritix.QuickConnect.Server.Managers;

    /// <summary>
    /// Implementation of QuickConnect service
    /// </summary>
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.Single,
        ConcurrencyMode = ConcurrencyMode.Multiple)]
    internal class QcPasswordServiceImpl :
        Torritix.QuickConnect.ServiceModel.Internal.IQcPasswordService,
        JalneBex.ServiceModel.IQcPasswordService,
        IDisposable
    {
        /// <summary>
        /// There is one instance for all clients, and calls run concurrently. The class holds no
        /// per-call state apart from HostBaseAddresses.
        /// </summary>
        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        #region IQcPasswordService Members

        /// <summary>
        /// Host BaseAddresses
        /// </summary>
        public IList<Uri> HostBaseAddresses
        {
            get;
            set;
        }

        /// <summary>
        /// Sync password from one connection to the list of connections.
        /// DateTime should be UTC.
        /// </summary>
        public void SyncPassword(DateTime utcTime, string id, string objectType, string password, IList<Guid> connectionIds)
        {
            // One incoming request is saved for each target connection. An empty list saves
            // nothing, and a duplicate id saves the same request twice.
            foreach (Guid connectionId in connectionIds)
            {
                PasswordSynchronizationManager.SaveIncomingRequest(utcTime, id, objectType, password, connectionId);
            }
        }

        /// <summary>
        /// Sync password from one connection to the list of connections.
        /// DateTime should be UTC.
        /// </summary>
        public void SyncPasswords(IList<ChangePasswordEntry> entries, IList<Guid> connectionIds)
        {
            // Entries are handled in list order. If one entry fails, the later entries are not
            // saved, while the earlier ones stay saved.
            foreach (var entry in entries)
            {
                this.SyncPassword(entry.UtcTime, entry.Id, entry.ObjectType, entry.Password, connectionIds);
            }
        }

        public void Dispose()
        {
            // The single instance is disposed when the host shuts down, which closes the
            // synchronization manager shared by all callers.
            PasswordSynchronizationManager.Close();
        }

        #endregion
        #region JalneBex.ServiceModel.IQcPasswordService members

        /// <summary>
        /// Sync password from one connection to the list of connections.
        /// DateTime should be UTC.
        /// </summary>
        void JalneBex.ServiceModel.IQcPasswordService.SyncPasswords(IList<JalneBex.ServiceModel.DataContracts.QcPasswordService.ChangePasswordEntry> entries, IList<Guid> connectionIds)
        {
            // Entries from the older contract are converted first and then go through the same
            // path as current clients.
            this.SyncPasswords(entries.Select(entry => QC53DataTransformation.ConvertFrom53(entry)).ToArray(), connectionIds);
        }

        #endregion
    }
}

namespace Torritix.QuickConnect.Server
{
    using System.Linq;
    using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
    using ConfigManagers = Torritix.QuickConnect.ConfigurationManagers.ConfigManagers;
    using ServiceModel = Torritix.QuickConnect.ServiceModel.Internal;
#if QC53_CONTRACTS
    using QC53Service = JalneBex.ServiceModel;
#endif
    using QcProjects = Torritix.QuickConnect.QcProjects;
    using static Torritix.QuickConnect.Server.Managers;
    using Torritix.QuickConnect.ServerCommon.Exceptions;
    using Torritix.QuickConnect.ServerCommon.Properties;
    using Torritix.QuickConnect.Server.ServiceEnvironments;

    /// <summary>
    /// There is one instance with single-threaded access, so setup operations from different
    /// clients run one after another and never overlap.
    /// </summary>
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.Single,
        ConcurrencyMode = ConcurrencyMode.Single)]
    internal class QcServiceConfiguration : ServiceModel.IQcServiceConfiguration, JalneBex.ServiceModel.IQcServiceConfiguration
    {
        private static readonly NLog.Logger log = LogManager.GetCurrentClassLogger();

        public void CreateDbs(ServiceModel.DbConfig configurationDbConfig, ServiceModel.DbConfig executionDbConfig)
        {
            log.Debug("{");
            try
            {
                // With no key given, a new key is generated, and its XML form serves as the shared
                // key for both databases.
                CreateDbsWithSharedKey(configurationDbConfig, executionDbConfig, Managers.ServiceEnvironmentConfigurator.CreateEncryptionAlgorithm().GetXmlRepresentation());
            }
            finally
            {
                log.Debug("}");
            }
        }

        public void CreateDbsWithSharedKey(ServiceModel.DbConfig configurationDbConfig, ServiceModel.DbConfig executionDbConfig, string sharedKey)
        {
            log.Debug("{");
            try
            {
                // Both DbConfigs must hold an encrypted password before any check or create step
                // below, because those steps and the saved registry settings use the configs as
                // passed. The password is encrypted only when none is set yet and a clear-text one
                // exists, so a config that arrives already encrypted is left untouched.
                EncryptDbConfigPassword(configurationDbConfig); // Important!!
                EncryptDbConfigPassword(executionDbConfig);     // Important!!

                // A fresh replication group id is used every time, so databases created here never
                // join an existing group.
                var replicationGroupId = Guid.NewGuid();

                ApplyCheck(Server.ServiceEnvironments.DbAlreadyExistsCheck.CreateConfigurationDbCheck(configurationDbConfig));
                ApplyCheck(Server.ServiceEnvironments.DbAlreadyExistsCheck.CreateExecutionDbCheck(executionDbConfig));

                var encryptedSharedKey = Torritix.QuickConnect.ServiceModel.Internal.Encryption.LocalEncryption.EncryptToBase64String(sharedKey);
                // The hash is computed before anything is created, so a shared key that cannot be
                // parsed fails here with BadEncryptionKey while no database exists yet.
                var sharedKeyHash = this.CalculateSharedKeyHash(sharedKey);

                // Each step is given with an undo action where there is one, so if a later step
                // throws, the databases created earlier in this block can be dropped again. The
                // message is used when that undo itself fails.
                using (var trans = new TransactionEmulator())
                {
                    trans.Execute(
                        () => ConfigManagers.DbConfigurationManager.CreateDb(configurationDbConfig),
                        () => ConfigManagers.DbConfigurationManager.DropDb(configurationDbConfig),
                        "Can't drop Configuration DB");

                    // When both configs name the same database on the same server, that database
                    // is created only once. Creating it a second time, or dropping it twice on
                    // rollback, would act on the configuration database itself.
                    if (!this.IsSameDb(configurationDbConfig, executionDbConfig))
                    {
                        trans.Execute(
                            () => ConfigManagers.DbConfigurationManager.CreateDb(executionDbConfig),
                            () => ConfigManagers.DbConfigurationManager.DropDb(executionDbConfig),
                            "Can't drop Execution DB");
                    }

                    // The content step writes into both databases and stores only the encrypted
                    // shared key and its hash. It runs after both databases exist and before the
                    // registry is changed, so a failure here leaves the registry pointing at the
                    // old settings.
                    trans.Execute(() => ConfigManagers.DbConfigurationManager.CreateDbContent(
                        configurationDbConfig,
                        executionDbConfig,
                        replicationGroupId,
                        ServiceEnvironment.Instance.ServiceInstanceInfo,
                        encryptedSharedKey,
                        sharedKeyHash));
                    // The registry is written last in the transaction. The service therefore
                    // switches to the new databases only once they exist and hold content.
                    trans.Execute(() => Managers.RegistrySettingsManager.SaveConfigurationDbConfig(configurationDbConfig));
                    trans.Execute(() => Managers.RegistrySettingsManager.SaveExecutionDbConfig(executionDbConfig));

                }

                // Configuring is done only when no database is in use yet. A service that already
                // runs against a database keeps its current environment, and the new registry
                // settings apply when that environment is next set up.
                if (!ServiceEnvironment.Instance.DbIsAvailable)
                {
                    Managers.ServiceEnvironmentConfigurator.ConfigurateDb();
                }
            }
            finally
            {
                log.Debug("}");
            }
        }

        public void ShareExistingDbs(ServiceModel.DbConfig configurationDbConfig, ServiceModel.DbConfig executionDbConfig, string sharedKey)
        {
            log.Debug("{");
            try
            {
                EncryptDbConfigPassword(configurationDbConfig); // Important!!
                EncryptDbConfigPassword(executionDbConfig);     // Important!!

                // Joining existing databases requires that the configuration database is
                // reachable, has the expected version and holds the hash of this exact shared key.
                // Checks run in order and stop at the first failure.
                ApplyCheck(
                    Server.ServiceEnvironments.DbIsAvailableCheck.CreateConfigurationDbCheck(configurationDbConfig),
                    Server.ServiceEnvironments.DbVersionCheck.CreateConfigurationDbCheck(configurationDbConfig),
                    Server.ServiceEnvironments.SharedKeyHashCheck.CreateCheck(configurationDbConfig, CalculateSharedKeyHash(sharedKey)));
                ApplyCheck(
                    Server.ServiceEnvironments.DbIsAvailableCheck.CreateExecutionDbCheck(executionDbConfig),
                    Server.ServiceEnvironments.DbVersionCheck.CreateExecutionDbCheck(executionDbConfig));

                var encryptedSharedKey = Torritix.QuickConnect.ServiceModel.Internal.Encryption.LocalEncryption.EncryptToBase64String(sharedKey);
                var serviceInstanceInfo = ServiceEnvironment.Instance.ServiceInstanceInfo;
                using (var trans = new TransactionEmulator())
                {
                    // Only this service instance is registered, and the other instances stay in
                    // the database. If a later step fails, the rollback removes this instance
                    // again by its ServiceId.
                    trans.Execute(
                        () => ConfigManagers.DbConfigurationManager.SetServiceInstance(configurationDbConfig, serviceInstanceInfo, encryptedSharedKey),
                        () => ConfigManagers.DbConfigurationManager.DeleteServiceInstance(configurationDbConfig, serviceInstanceInfo.ServiceId),
                        "Can't unregister Service from DB");

                    trans.Execute(() => Managers.RegistrySettingsManager.SaveConfigurationDbConfig(configurationDbConfig));
                    trans.Execute(() => Managers.RegistrySettingsManager.SaveExecutionDbConfig(executionDbConfig));
                }

                if (!ServiceEnvironment.Instance.DbIsAvailable)
                {
                    Managers.ServiceEnvironmentConfigurator.ConfigurateDb();
                }
            }
            finally
            {
                log.Debug("}");
            }
        }

        public void TakeExistingDbs(ServiceModel.DbConfig configurationDbConfig, ServiceModel.DbConfig executionDbConfig, string sharedKey, bool overrideSharedKey)
        {
            log.Debug("{");
            try
            {
                EncryptDbConfigPassword(configurationDbConfig); // Important!!
                EncryptDbConfigPassword(executionDbConfig);     // Important!!

                var encryptedSharedKey = Torritix.QuickConnect.ServiceModel.Internal.Encryption.LocalEncryption.EncryptToBase64String(sharedKey);
                var sharedKeyHash = this.CalculateSharedKeyHash(sharedKey);

                // When overrideSharedKey is true, the stored key hash is not compared. This lets a
                // service take over databases whose key it does not know, and the new key and hash
                // then replace the stored ones.
                var configChecks = overrideSharedKey 
                    ? new IDbCheck[] {
                            Server.ServiceEnvironments.DbIsAvailableCheck.CreateConfigurationDbCheck(configurationDbConfig),
                            Server.ServiceEnvironments.DbVersionCheck.CreateConfigurationDbCheck(configurationDbConfig)
                        }
                    : new IDbCheck[] {
                            Server.ServiceEnvironments.DbIsAvailableCheck.CreateConfigurationDbCheck(configurationDbConfig),
                            Server.ServiceEnvironments.DbVersionCheck.CreateConfigurationDbCheck(configurationDbConfig),
                            Server.ServiceEnvironments.SharedKeyHashCheck.CreateCheck(configurationDbConfig, sharedKeyHash)
                        };
                this.ApplyCheck(configChecks);

                this.ApplyCheck(
                    DbIsAvailableCheck.CreateExecutionDbCheck(executionDbConfig),
                    DbVersionCheck.CreateExecutionDbCheck(executionDbConfig));

                var serviceInstanceInfo = ServiceEnvironment.Instance.ServiceInstanceInfo;

                // This step removes every registered service instance and leaves only this one. It
                // runs outside any transaction, so a failure in the registry writes below does not
                // restore the deleted instances.
                ConfigManagers.DbConfigurationManager.DeleteAllAndSetThisServiceInstance(configurationDbConfig, serviceInstanceInfo, encryptedSharedKey, sharedKeyHash);

                Managers.RegistrySettingsManager.SaveConfigurationDbConfig(configurationDbConfig);
                Managers.RegistrySettingsManager.SaveExecutionDbConfig(executionDbConfig);

                if (!ServiceEnvironment.Instance.DbIsAvailable)
                {
                    Managers.ServiceEnvironmentConfigurator.ConfigurateDb();
                }
            }
            finally
            {
                log.Debug("}");
            }
        }

        public ServiceModel.DbConfig GetCurrentConfigurationDb()
        {
            log.Debug("{");
            try
            {
                return Managers.RegistrySettingsManager.ReadConfigurationDbConfig();
            }
            finally
            {
                log.Debug("}");
            }
        }

        public ServiceModel.DbConfig GetCurrentExecutionDb()
        {
            log.Debug("{");
            try
            {
                return Managers.RegistrySettingsManager.ReadExecutionDbConfig();
            }
            finally
            {
                log.Debug("}");
            }
        }

        public string GetCurrentSharedKey()
        {
            log.Debug("{");
            try
            {
                // The stored key is kept encrypted and is decrypted only on request, so the caller
                // receives the plain shared key.
                return Torritix.QuickConnect.ServiceModel.Internal.Encryption.LocalEncryption.DecryptFromBase64String(ServiceEnvironment.Instance.EncryptedSharedKey);
            }
            finally
            {
                log.Debug("}");
            }
        }

        public ServiceModel.ServiceInstanceInfo GetServiceInstanceInfo()
        {
            log.Debug("{");
            try
            {
                var result = ServiceEnvironment.Instance.ServiceInstanceInfo;
                return result;
            }
            finally
            {
                log.Debug("}");
            }
        }

        public ServiceModel.ServiceLoggingConfigurationInfo GetServiceConfigurationInfo()
        {
            log.Debug("{");
            try
            {
                var result = ServiceEnvironment.Instance.GetServiceConfigurationInfo();
                return result;
            }
            finally
            {
                log.Debug("}");
            }
        }

        public void SaveServiceConfigurationInfo(ServiceModel.ServiceLoggingConfigurationInfo config)
        {
            log.Debug("{");
            try
            {
                ServiceEnvironment.Instance.SaveServiceConfigurationInfo(config);
            }
            finally
            {
                log.Debug("}");
            }
        }

        public ServiceModel.ServiceInstanceInfo[] EnumerateServiceInstances()
        {
            log.Debug("{");
            try
            {
                return ConfigManagers.DbConfigurationManager.GetServiceInstances();
            }
            finally
            {
                log.Debug("}");
            }
        }

        public int? GetNetTcpBindingPort()
        {
            log.Debug("{");
            try
            {
                return ServiceEnvironment.Instance.NetTcpBindingPort;
            }
            finally
            {
                log.Debug("}");
            }
        }

        public void SetNetTcpBindingPort(int? port)
        {
            log.Debug("{");
            try
            {
                ServiceEnvironment.Instance.SetNetTcpBindingPort(port);
            }
            finally
            {
                log.Debug("}");
            }
        }

        /// <summary>
        /// Checks run in the order given. The first failing check throws with its own message, and
        /// the remaining checks are not run.
        /// </summary>
        private void ApplyCheck(params IDbCheck[] checks)
        {
            foreach (var check in checks)
            {
                if (!check.Check())
                {
                    throw new ApplicationException(check.Message);
                }
            }
        }

        private void EncryptDbConfigPassword(ServiceModel.DbConfig dbConfig)
        {
            if (dbConfig.EncryptedPassword == null && dbConfig.ClearTextPassword != null)
            {
                dbConfig.EncryptedPassword = Torritix.QuickConnect.ServiceModel.Internal.Encryption.LocalEncryption.EncryptString(dbConfig.ClearTextPassword);
            }
        }

        /// <summary>
        /// Any failure while the key is parsed or hashed is reported as BadEncryptionKey, and the
        /// original exception is kept as the inner exception.
        /// </summary>
        private string CalculateSharedKeyHash(string sharedKey)
        {
            try
            {
                using (var encAlgorithm = Torritix.QuickConnect.ServiceModel.Internal.AlgorithmFactory.CreateFromString(sharedKey))
                {
                    return encAlgorithm.CalclulateHash();
                }
            }
            catch (Exception ex)
            {
                throw new QcServiceException(ErrorStrings.BadEncryptionKey, ex);
            }
        }

        /// <summary>
        /// Two configs are the same database when the database name and the data source match,
        /// ignoring case. Other settings, such as credentials, are not compared.
        /// </summary>
        private bool IsSameDb(ServiceModel.DbConfig dbConfig1, ServiceModel.DbConfig dbConfig2)
        {
            return string.Equals(dbConfig1.Database, dbConfig2.Database, StringComparison.OrdinalIgnoreCase)
                && string.Equals(dbConfig1.DataSource, dbConfig2.DataSource, StringComparison.OrdinalIgnoreCase);
        }

        #region QC 5.3 compatibility

        /// <summary>
        /// The older contract maps each call onto the current implementation after converting its
        /// data, so both contracts share the same checks and steps.
        /// </summary>
        void JalneBex.ServiceModel.IQcServiceConfiguration.CreateDbs(JalneBex.ServiceModel.DataContracts.ServiceDb.DbConfig configurationDbConfig, JalneBex.ServiceModel.DataContracts.ServiceDb.DbConfig executionDbConfig)
        {
            CreateDbs(configurationDbConfig.ConvertFrom53(), executionDbConfig.ConvertFrom53());
        }

        void JalneBex.ServiceModel.IQcServiceConfiguration.CreateDbsWithSharedKey(JalneBex.ServiceModel.DataContracts.ServiceDb.DbConfig configurationDbConfig, JalneBex.ServiceModel.DataContracts.ServiceDb.DbConfig executionDbConfig, string sharedKey)
        {
            CreateDbsWithSharedKey(configurationDbConfig.ConvertFrom53(), executionDbConfig.ConvertFrom53(), sharedKey);
        }

        JalneBex.ServiceModel.DataContracts.ServiceDb.ServiceInstanceInfo[] JalneBex.ServiceModel.IQcServiceConfiguration.EnumerateServiceInstances()
        {
            return EnumerateServiceInstances().Select(info => info.ConvertTo53()).ToArray();
        }

        JalneBex.ServiceModel.DataContracts.ServiceDb.DbConfig JalneBex.ServiceModel.IQcServiceConfiguration.GetCurrentConfigurationDb()
        {
            return GetCurrentConfigurationDb().ConvertTo53();
        }

        JalneBex.ServiceModel.DataContracts.ServiceDb.DbConfig JalneBex.ServiceModel.IQcServiceConfiguration.GetCurrentExecutionDb()
        {
            return GetCurrentExecutionDb().ConvertTo53();
        }

#if QC53_CONTRACTS
        QC53Service.ServiceLoggingConfigurationInfo JalneBex.ServiceModel.IQcServiceConfiguration.GetServiceConfigurationInfo()
        {
            return GetServiceConfigurationInfo().ConvertTo53();
        }
#endif

        JalneBex.ServiceModel.DataContracts.ServiceDb.ServiceInstanceInfo JalneBex.ServiceModel.IQcServiceConfiguration.GetServiceInstanceInfo()
        {
            return GetServiceInstanceInfo().ConvertTo53();
        }

#if QC53_CONTRACTS
        void JalneBex.ServiceModel.IQcServiceConfiguration.SaveServiceConfigurationInfo(QC53Service.ServiceLoggingConfigurationInfo config)
        {
            SaveServiceConfigurationInfo(config.ConvertFrom53());
        }
#endif

        void JalneBex.ServiceModel.IQcServiceConfiguration.ShareExistingDbs(JalneBex.ServiceModel.DataContracts.ServiceDb.DbConfig configurationDbConfig, JalneBex.ServiceModel.DataContracts.ServiceDb.DbConfig executionDbConfig, string sharedKey)
        {
            ShareExistingDbs(configurationDbConfig.ConvertFrom53(), executionDbConfig.ConvertFrom53(), sharedKey);
        }

        void JalneBex.ServiceModel.IQcServiceConfiguration.TakeExistingDbs(JalneBex.ServiceModel.DataContracts.ServiceDb.DbConfig configurationDbConfig, JalneBex.ServiceModel.DataContracts.ServiceDb.DbConfig executionDbConfig, string sharedKey, bool overrideSharedKey)
        {
            TakeExistingDbs(configurationDbConfig.ConvertFrom53(), executionDbConfig.ConvertFrom53(), sharedKey, overrideSharedKey);
        }
        #endregion
    }
}
