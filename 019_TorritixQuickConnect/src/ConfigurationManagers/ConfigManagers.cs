namespace Torritix.QuickConnect.ConfigurationManagers
{
    using Torritix.QuickConnect.QcProjects.ConfigurationVersioning;
    using Torritix.QuickConnect.QcProjects.DbConfiguration;
    using static Torritix.QuickConnect.QcProjects.DbManagers;

    /// <summary>
    /// Contains references to instances of services allowing to manage the configuration in the QuickConnect database
    /// </summary>
    public static class ConfigManagers
    {
        #region Private Members

        /// <summary>
        /// All fields start null and are filled once, on first read of the matching property below;
        /// code in this class reads them only through those properties so creation and versioning
        /// registration are never skipped.
        /// </summary>
        private static WorkflowConfigManager workflowConfigManager;                                 // the object responsible for managing the workflow configuration
        private static WorkflowScheduleConfigManager workflowScheduleConfigManager;                 // the object responsible for managing the workflow schedule configuration
        private static ConnectionConfigManager connectionConfigManager;                             // the object responsible for managing the connection configurations
        private static MailConfigurationsManager mailConfigurationsManager;                         // the object responsible for managing the mail configruations
        private static LinkedConnectionsPairConfigManager linkedConnectionsPairConfigManager;       // the object responsible for managing the ids of the linked-connection pairs
        private static MappingScheduleConfigManager mappingScheduleConfigManager;                   // the object responsible for managing the mapping schedule configurations
        private static ClearSyncHistorySettingsManager clearSyncHistorySettingsManager;             // the object responsible for managing the clear sync history settings
        private static ClearSyncHistoryScheduleManager clearSyncHistoryScheduleManager;             // the object responsible for managing the clear sync history schedule
        private static VersioningManager versioningManager;                                         // the object responsible for managing the restricted areas
        private static DbConfigurationManager dbConfigurationManager;                               // the object responsible for managing the database configuration

        #endregion Private Members

        #region Public Properties

        /// <summary>
        /// Gets a reference to the object responsible for managing the workflow configuration.
        /// </summary>
        /// <value>The reference to the object responsible for managing the workflow configuration.</value>
        public static IWorkflowConfigManager WorkflowConfigManager
        {
            // Double-checked lazy creation: the outer null test avoids taking the lock on every
            // read, the inner test stops two threads that both passed the outer test from creating
            // two instances.
            get
            {
                if (ConfigManagers.workflowConfigManager == null)
                {
                    lock (typeof(WorkflowConfigManager))
                    {
                        if (ConfigManagers.workflowConfigManager == null)
                        {
                            // Reading WorkflowScheduleConfigManager here creates and registers the
                            // schedule manager first if needed, so the workflow manager always
                            // receives the shared schedule instance rather than a second one.
                            ConfigManagers.workflowConfigManager = new WorkflowConfigManager(DbConnectionProvidersManager.ConfigurationDbConnectionProvider, ConfigManagers.WorkflowScheduleConfigManager as WorkflowScheduleConfigManager);
                            ((IVersioningItemRegistrator)ConfigManagers.VersioningManager).RegisterItem(VersioningItemType.Workflows, ConfigManagers.workflowConfigManager);
                        }
                    }
                }

                // Once set, the field is never reset, so every caller shares this one instance for
                // the life of the process.
                return ConfigManagers.workflowConfigManager;
            }
        }

        /// <summary>
        /// Gets a reference to the object responsible for managing the workflow schedule configuration.
        /// </summary>
        /// <value>
        /// The reference to the object responsible for managing the workflow schedule configuration.
        /// </value>
        public static IWorkflowScheduleConfigManager WorkflowScheduleConfigManager
        {
            // Same double-checked pattern as above; the lock is taken on the manager's type
            // object, so any other code locking on that type contends with this initialisation.
            get
            {
                if (ConfigManagers.workflowScheduleConfigManager == null)
                {
                    lock (typeof(WorkflowScheduleConfigManager))
                    {
                        if (ConfigManagers.workflowScheduleConfigManager == null)
                        {
                            // Registration with the versioning manager happens inside the lock and
                            // only on creation, so the instance is registered exactly once.
                            ConfigManagers.workflowScheduleConfigManager = new WorkflowScheduleConfigManager(DbConnectionProvidersManager.ConfigurationDbConnectionProvider);
                            ((IVersioningItemRegistrator)ConfigManagers.VersioningManager).RegisterItem(VersioningItemType.WorkflowSchedule, ConfigManagers.workflowScheduleConfigManager);
                        }
                    }
                }

                return ConfigManagers.workflowScheduleConfigManager;
            }
        }

        /// <summary>
        /// Gets a reference to the object responsible for managing the connection configurations.
        /// </summary>
        /// <value>
        /// The reference to the object responsible for managing the connection configurations.
        /// </value>
        public static IConnectionConfigManager ConnectionConfigManager
        {
            // Same double-checked lazy creation; registration under VersioningItemType.Connections
            // happens only when the instance is first built.
            get
            {
                if (ConfigManagers.connectionConfigManager == null)
                {
                    lock (typeof(ConnectionConfigManager))
                    {
                        if (ConfigManagers.connectionConfigManager == null)
                        {
                            ConfigManagers.connectionConfigManager = new ConnectionConfigManager(DbConnectionProvidersManager.ConfigurationDbConnectionProvider);
                            ((IVersioningItemRegistrator)ConfigManagers.VersioningManager).RegisterItem(VersioningItemType.Connections, ConfigManagers.connectionConfigManager);
                        }
                    }
                }

                return ConfigManagers.connectionConfigManager;
            }
        }

        /// <summary>
        /// Gets a reference to the object responsible for managing the mail configurations.
        /// </summary>
        /// <value>
        /// The reference to the object responsible for managing the mail configurations.
        /// </value>
        public static IMailConfigurationsManager MailConfigurationsManager 
        { 
            // Public callers get the interface; the concrete instance is exposed internally so
            // library code can call the overload that takes an existing database connection.
            get { return ConfigManagers.InternalMailConfigurationsManager; } 
        }

        internal static MailConfigurationsManager InternalMailConfigurationsManager
        {
            // Unlike most managers here, the mail manager is not registered with the versioning
            // manager.
            get
            {
                if (ConfigManagers.mailConfigurationsManager == null)
                {
                    lock (typeof(MailConfigurationsManager))
                    {
                        if (ConfigManagers.mailConfigurationsManager == null)
                        {
                            ConfigManagers.mailConfigurationsManager = new MailConfigurationsManager(DbConnectionProvidersManager.ConfigurationDbConnectionProvider);
                        }
                    }
                }

                return ConfigManagers.mailConfigurationsManager;
            }
        }

        /// <summary>
        /// Gets a reference to the object responsible for managing the connections mappings configurations.
        /// </summary>
        /// <value>
        /// The reference to the object responsible for managing the connections mappings configurations.
        /// </value>
        public static ILinkedConnectionsPairConfigManager LinkedConnectionsPairConfigManager
        {
            // The linked-pairs manager is not registered for versioning itself, but it is handed
            // the mapping schedule manager, which is.
            get
            {
                if (ConfigManagers.linkedConnectionsPairConfigManager == null)
                {
                    lock (typeof(LinkedConnectionsPairConfigManager))
                    {
                        if (ConfigManagers.linkedConnectionsPairConfigManager == null)
                        {
                            // Reading MappingScheduleConfigManager first builds and registers that
                            // manager if needed, so both share one schedule instance.
                            ConfigManagers.linkedConnectionsPairConfigManager = new LinkedConnectionsPairConfigManager(DbConnectionProvidersManager.ConfigurationDbConnectionProvider, ConfigManagers.MappingScheduleConfigManager as MappingScheduleConfigManager);
                        }
                    }
                }

                return ConfigManagers.linkedConnectionsPairConfigManager;
            }
        }

        /// <summary>
        /// Gets a reference to the object responsible for managing the connections mappings schedule configurations.
        /// </summary>
        /// <value>
        /// The reference to the object responsible for managing the connections mappings schedule configurations.
        /// </value>
        public static IMappingScheduleConfigManager MappingScheduleConfigManager
        {
            // Double-checked lazy creation; registration under VersioningItemType.MappingSchedule
            // happens only once, on creation.
            get
            {
                if (ConfigManagers.mappingScheduleConfigManager == null)
                {
                    lock (typeof(MappingScheduleConfigManager))
                    {
                        if (ConfigManagers.mappingScheduleConfigManager == null)
                        {
                            ConfigManagers.mappingScheduleConfigManager = new MappingScheduleConfigManager(DbConnectionProvidersManager.ConfigurationDbConnectionProvider);
                            ((IVersioningItemRegistrator)ConfigManagers.VersioningManager).RegisterItem(VersioningItemType.MappingSchedule, ConfigManagers.mappingScheduleConfigManager);
                        }
                    }
                }

                return ConfigManagers.mappingScheduleConfigManager;
            }
        }

        /// <summary>
        /// Gets a reference to the object responsible for managing the clear sync history settings configurations.
        /// </summary>
        /// <value>
        /// The reference to the object responsible for managing the clear sync history settings configurations.
        /// </value>
        public static IClearSyncHistorySettingsManager ClearSyncHistorySettingsManager
        {
            // Reading ClearSyncHistoryScheduleManager inside this initialiser builds and registers
            // the schedule manager before the settings manager, which is not registered itself.
            get
            {
                if (ConfigManagers.clearSyncHistorySettingsManager == null)
                {
                    lock (typeof(ClearSyncHistorySettingsManager))
                    {
                        if (ConfigManagers.clearSyncHistorySettingsManager == null)
                        {
                            ConfigManagers.clearSyncHistorySettingsManager = new ClearSyncHistorySettingsManager(DbConnectionProvidersManager.ConfigurationDbConnectionProvider, ConfigManagers.ClearSyncHistoryScheduleManager as ClearSyncHistoryScheduleManager);
                        }
                    }
                }

                return ConfigManagers.clearSyncHistorySettingsManager;
            }
        }

        /// <summary>
        /// Gets a reference to the object responsible for managing the clear sync history schedule configurations.
        /// </summary>
        /// <value>
        /// The reference to the object responsible for managing the clear sync history schedule configurations.
        /// </value>
        public static IClearSyncHistoryScheduleManager ClearSyncHistoryScheduleManager
        {
            // Double-checked lazy creation; registration under
            // VersioningItemType.ClearSyncHistorySchedule happens only on first build.
            get
            {
                if (ConfigManagers.clearSyncHistoryScheduleManager == null)
                {
                    lock (typeof(ClearSyncHistoryScheduleManager))
                    {
                        if (ConfigManagers.clearSyncHistoryScheduleManager == null)
                        {
                            ConfigManagers.clearSyncHistoryScheduleManager = new ClearSyncHistoryScheduleManager(DbConnectionProvidersManager.ConfigurationDbConnectionProvider);
                            ((IVersioningItemRegistrator)ConfigManagers.VersioningManager).RegisterItem(VersioningItemType.ClearSyncHistorySchedule, ConfigManagers.clearSyncHistoryScheduleManager);
                        }
                    }
                }

                return ConfigManagers.clearSyncHistoryScheduleManager;
            }
        }

        /// <summary>
        /// Gets a reference to the object responsible for managing the restricted areas.
        /// </summary>
        /// <value>
        /// The reference to the object responsible for managing the restricted areas.
        /// </value>
        public static IVersioningManager VersioningManager
        {
            // Other getters call this from inside their own locks, so it takes a different lock
            // and registers nothing, which keeps it free of calls back into those getters.
            get
            {
                if (ConfigManagers.versioningManager == null)
                {
                    lock (typeof(VersioningManager))
                    {
                        if (ConfigManagers.versioningManager == null)
                        {
                            ConfigManagers.versioningManager = new VersioningManager(DbConnectionProvidersManager.ConfigurationDbConnectionProvider);
                        }
                    }
                }

                return ConfigManagers.versioningManager;
            }
        }

        /// <summary>
        /// Gets a reference to the object responsible for managing the database configuration.
        /// </summary>
        /// <value>
        /// The reference to the object responsible for managing the database configuration.
        /// </value>
        public static IDbConfigurationManager DbConfigurationManager
        {
            // The only manager built without the configuration database connection provider.
            get
            {
                if (ConfigManagers.dbConfigurationManager == null)
                {
                    lock (typeof(DbConfigurationManager))
                    {
                        if (ConfigManagers.dbConfigurationManager == null)
                        {
                            ConfigManagers.dbConfigurationManager = new DbConfigurationManager();
                        }
                    }
                }

                return ConfigManagers.dbConfigurationManager;
            }
        }

        #endregion Public Properties
    }
}
