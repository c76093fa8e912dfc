/*
 * Gives the server one lazily built, process-wide instance of each manager, each exposed as a
 * static property that creates its object on first read and returns the same object afterwards.
 * Several managers are built from other singletons in this class and from ConfigManagers,
 * DbManagers, Providers and ServiceEnvironment. Reading a property may therefore build a chain of
 * dependencies. Construction order follows that chain rather than any startup sequence. Some
 * getters guard creation with double-checked locking and others create without a lock. The service
 * host and extensions managers also have setters, so a different implementation can be put in
 * place before or after first use.
 */
using Torritix.QuickConnect.Server.Execution;
using Torritix.QuickConnect.Server.License;
using Torritix.QuickConnect.Server.PasswordSync;
using Torritix.QuickConnect.Server.ServiceEnvironments;
using Torritix.QuickConnect.Server.StorageCollector;
using Torritix.QuickConnect.Server.SyncHistory;
using Torritix.QuickConnect.Scheduling;
using Torritix.QuickConnect.Server.Properties;
using Torritix.QuickConnect.QcPasswordService;
using Torritix.QuickConnect.ConnectionPoints;
using Torritix.QuickConnect.SyncHistory;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.ConfigurationManagers;
using Torritix.QuickConnect.QcProjects;
using Torritix.QuickConnect.ServiceModel;

namespace Torritix.QuickConnect.Server
{
    /// <summary>
    /// Contains singletons of Managers (the Server Core API entry point).
    /// </summary>
    internal static class Managers
    {
        /// <summary>
        /// Backing fields for the properties below. Each stays null until its property is first
        /// read. After that, only ServiceHostManager and ExtensionsManager can change their field,
        /// through their setters.
        /// </summary>
        private static ExecutionManager executionManager;
        private static SchedulerManager schedulerManager;
        private static SyncHistoryManager syncHistoryManager;
        private static QCSyncHistoryReader qcSyncHistoryReader;
        private static ManualMappingManager manualMappingManager;
        private static ClearSyncHistoryManager clearSyncHistoryManager;
        private static QCPasswordSyncManager passwordSyncManager;
        private static EventLogManager eventLogManager;
        private static QCLicenseManager licenseManager;
        private static RegistrySettingsManager registrySettingsManager;
        private static ServiceEnvironmentConfigurator serviceEnvironmentConfigurator;
        private static QCConnectorSpaceReader connectorSpaceReader;
        private static QCMappingStorageReader mappingStorageReader;
        private static PasswordSynchronizationManager passwordSynchronizationManager;
        private static PasswordConfigurationManager passwordConfigurationManager;
        private static ConnectionPointManager connectionPointManager;
        private static PasswordSettingsManager passwordSettingsManager;
        private static MailSendManager mailSendManager;
        private static DbStorageCollector dbStorageCollector;
        private static IServiceHostManager serviceHostManager;
        private static IQcExtensionsManager extensionsManager;


        public static QCConnectorSpaceReader QcConnectorSpaceReader
        {
            get
            {
                // The check outside the lock lets every read after creation return without
                // locking. The repeated check inside the lock covers two threads that both saw
                // null: only the first to enter builds the reader, and the second returns that
                // same instance. The other locked getters in this class follow the same pattern.
                if (connectorSpaceReader == null)
                {
                    // The lock is taken on the reader's Type object, so any other code that locks
                    // on this same Type waits on this getter, and this getter waits on it.
                    lock (typeof(QCConnectorSpaceReader))
                    {
                        if (connectorSpaceReader == null)
                        {
                            connectorSpaceReader = new QCConnectorSpaceReader();
                        }
                    }
                }
                return connectorSpaceReader;
            }
        }


        public static QCMappingStorageReader QcMappingStorageReader
        {
            get
            {
                if (mappingStorageReader == null)
                {
                    lock (typeof(QCMappingStorageReader))
                    {
                        if (mappingStorageReader == null)
                        {
                            mappingStorageReader = new QCMappingStorageReader();
                        }
                    }
                }
                return mappingStorageReader;
            }
        }


        /// <summary>
        /// Gets an instance of the ExecutionManager class.
        /// </summary>
        public static IExecutionManager ExecutionManager
        {
            get
            {
                if (executionManager == null)
                {
                    lock (typeof(ExecutionManager))
                    {
                        if (executionManager == null)
                        {
                            // Dependencies are read through other singleton properties while this
                            // lock is held. The first read of ExecutionManager can therefore also
                            // create SyncHistoryManager here and the connector connection provider
                            // in Providers. Those instances are then shared with every other
                            // consumer of those properties.
                            executionManager = new ExecutionManager(SyncHistoryManager,
                                                                     ConfigManagers.WorkflowConfigManager,
                                                                     ConfigManagers.LinkedConnectionsPairConfigManager,
                                                                     ConfigManagers.ConnectionConfigManager,
                                                                     DbManagers.ExecutionStorageManager,
                                                                     DbManagers.ConnectorSpaceManager,
                                                                     DbManagers.MappingStorageManager,
                                                                     Providers.QcConnectorConnectionProvider
                                                                     );
                        }
                    }
                }
                return executionManager;
            }
        }


        /// <summary>
        /// Gets an instance of the SchedulerManager class.
        /// </summary>
        public static ISchedulerManager SchedulerManager
        {
            get
            {
                if (schedulerManager == null)
                {
                    lock (typeof(SchedulerManager))
                    {
                        if (schedulerManager == null)
                        {
                            schedulerManager = new SchedulerManager();
                        }
                    }
                }
                return schedulerManager;
            }
        }


        /// <summary>
        /// Gets an instance of the SyncHistoryManager class.
        /// </summary>
        public static ISyncHistoryManager SyncHistoryManager
        {
            get
            {
                if (syncHistoryManager == null)
                {
                    lock (typeof(SyncHistoryManager))
                    {
                        if (syncHistoryManager == null)
                        {
                            // Built from the service instance info held by ServiceEnvironment and
                            // the sync history database manager. ExecutionManager and
                            // ClearSyncHistoryManager both receive this instance through the
                            // property rather than building their own.
                            syncHistoryManager = new SyncHistoryManager(
                                ServiceEnvironment.Instance.ServiceInstanceInfo,
                                DbManagers.SyncHistoryDbManager);
                        }
                    }
                }
                return syncHistoryManager;
            }
        }


        /// <summary>
        /// Gets an instance of the ManualMapping Manager class.
        /// </summary>
        public static ManualMappingManager ManualMappingManager
        {
            get
            {
                if (manualMappingManager == null)
                {
                    lock (typeof(ManualMappingManager))
                    {
                        if (manualMappingManager == null)
                        {
                            manualMappingManager = new ManualMappingManager(DbManagers.ExecutionStorageManager);
                        }
                    }
                }
                return manualMappingManager;
            }
        }


        public static ClearSyncHistoryManager ClearSyncHistoryManager 
        {
            get
            {
                if (clearSyncHistoryManager == null)
                {
                    lock (typeof(ClearSyncHistoryManager))
                    {
                        if (clearSyncHistoryManager == null)
                        {
                            // Combines the clear-history schedule and settings from ConfigManagers
                            // with the shared SyncHistoryManager and the password storage manager
                            // from DbManagers. The first read can therefore also create
                            // SyncHistoryManager.
                            clearSyncHistoryManager = new ClearSyncHistoryManager(
                                ConfigManagers.ClearSyncHistoryScheduleManager,
                                ConfigManagers.ClearSyncHistorySettingsManager,
                                Managers.SyncHistoryManager,
                                DbManagers.PasswordStorageManager);
                        }
                    }
                }
                return clearSyncHistoryManager;
            }
        }

        
        /// <summary>
        /// Gets a singleton of the QCSyncHistoryReader class.
        /// </summary>
        public static IQCSyncHistoryReader QcSyncHistoryReader
        {
            get
            {
                if (qcSyncHistoryReader == null)
                {
                    lock (typeof(QCSyncHistoryReader))
                    {
                        if (qcSyncHistoryReader == null)
                        {
                            // Reads from the same sync history database manager that
                            // SyncHistoryManager is constructed with.
                            qcSyncHistoryReader = new QCSyncHistoryReader(DbManagers.SyncHistoryDbManager);
                        }
                    }
                }
                return qcSyncHistoryReader;
            }
        }

        
        /// <summary>
        /// Gets a singleton of the IQCPasswordSyncManager class.
        /// </summary>
        public static IQCPasswordSyncManager QCPasswordSyncManager
        {
            get
            {
                if (passwordSyncManager == null)
                {
                    lock (typeof(QCPasswordSyncManager))
                    {
                        if (passwordSyncManager == null)
                        {
                            passwordSyncManager = new QCPasswordSyncManager();
                        }
                    }
                }
                return passwordSyncManager;
            }
        }


        /// <summary>
        /// Gets a singleton of the EventLogManager class.
        /// </summary>
        public static IEventLogManager EventLogManager
        {
            get
            {
                if (eventLogManager == null)
                {
                    lock (typeof(EventLogManager))
                    {
                        if (eventLogManager == null)
                        {
                            eventLogManager = new EventLogManager();
                        }
                    }
                }
                return eventLogManager;
            }
        }


        /// <summary>
        /// Gets a singleton of the QCLicenseManager class.
        /// </summary>
        public static ILicenseManager LicenseManager
        {
            get
            {
                if (licenseManager == null)
                {
                    lock (typeof(QCLicenseManager))
                    {
                        if (licenseManager == null)
                        {
                            licenseManager = new QCLicenseManager();
                        }
                    }
                }
                return licenseManager;
            }
        }


        public static PasswordSynchronizationManager PasswordSynchronizationManager
        {
            get
            {
                if (passwordSynchronizationManager == null)
                {
                    // Created on first read without taking a lock. The getters from here to the
                    // end of the class follow this simpler form, except MailSendManager.
                    passwordSynchronizationManager = new PasswordSynchronizationManager();
                }
                return passwordSynchronizationManager;
            }
        }

        public static PasswordConfigurationManager PasswordConfigurationManager
        {
            get
            {
                if (passwordConfigurationManager == null)
                {
                    passwordConfigurationManager = new PasswordConfigurationManager();
                }
                return passwordConfigurationManager;
            }
        }

        public static ConnectionPointManager ConnectionPointManager
        {
            get
            {
                if (connectionPointManager == null)
                {
                    connectionPointManager = new ConnectionPointManager();
                }
                return connectionPointManager;
            }
        }

        public static PasswordSettingsManager PasswordSettingsManager
        {
            get
            {
                if (passwordSettingsManager == null)
                {
                    passwordSettingsManager = new PasswordSettingsManager();
                }
                return passwordSettingsManager;
            }
        }

        public static RegistrySettingsManager RegistrySettingsManager
        {
            get
            {
                if (registrySettingsManager == null)
                {
                    registrySettingsManager = new RegistrySettingsManager();
                }
                return registrySettingsManager;
            }
        }

        public static ServiceEnvironmentConfigurator ServiceEnvironmentConfigurator
        {
            get
            {
                if (serviceEnvironmentConfigurator == null)
                {
                    serviceEnvironmentConfigurator = new ServiceEnvironmentConfigurator();
                }
                return serviceEnvironmentConfigurator;
            }
        }

        public static MailSendManager MailSendManager
        {
            get
            {
                if (mailSendManager == null)
                {
                    // Uses the same double-checked locking as the getters near the top of the
                    // class.
                    lock (typeof (MailSendManager))
                    {
                        if (mailSendManager == null)
                        {
                            mailSendManager = new MailSendManager();
                        }
                    }
                }
                return mailSendManager;
            }
        }

        public static DbStorageCollector DbStorageCollector
        {
            get
            {
                if (dbStorageCollector == null)
                {
                    dbStorageCollector = new DbStorageCollector();
                }
                return dbStorageCollector;
            }
        }

        public static IServiceHostManager ServiceHostManager
        {
            get
            {
                // The default ServiceHostManager is built only if nothing has been assigned
                // through the setter. Code that assigns an implementation before the first read
                // means the default is never created.
                if (serviceHostManager == null)
                {
                    serviceHostManager = new ServiceHostManager();
                }
                return serviceHostManager;
            }

            // Replaces the shared instance for every later read. Assigning null makes the next
            // read build a fresh ServiceHostManager.
            set
            {
                serviceHostManager = value;
            }
        }

        public static IQcExtensionsManager ExtensionsManager
        {
            get
            {
                if (extensionsManager == null)
                {
                    // Falls back to a new QcExtensionsManager when no instance has been assigned.
                    extensionsManager = new QcExtensionsManager();
                }
                return extensionsManager;
            }

            // Replaces the shared extensions manager for later reads. Assigning null makes the
            // next read create a new default instance.
            internal set
            {
                extensionsManager = value;
            }
        }
    }
}
