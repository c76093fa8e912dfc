/*
 * Gives process-wide, lazily created single instances of the database-backed managers. Each
 * property builds its manager on first access with double-checked locking and returns that same
 * instance afterwards. The connection providers manager is the root: every other manager is built
 * from its execution-data provider, and the password storage manager also from its configuration
 * provider. The sync history manager is additionally built from the execution storage manager, so
 * first access to one property can trigger creation of others.
 */
using JalneBex.QcDbConnection;
using JalneBex.ExecutionStorage;
using JalneBex.ConfigurationManagers;
using JalneBex.ConnectorSpace;
using JalneBex.MappingStorage;
using JalneBex.SyncHistory;
using JalneBex.QcProjects.QcPasswordService;
using JalneBex.QcProjects.ConfigurationVersioning;

namespace JalneBex.QcProjects
{
    public static class DbManagers
    {
        /// <summary>
        /// These backing fields stay null until the matching property first runs, and nothing here
        /// resets them, so each instance lives for the rest of the process.
        /// </summary>
        private static DbConnectionProvidersManager dbConnectionProvidersManager;
        private static ExecutionStorageManager executionStorageManager;
        private static ConnectorSpaceManager connectorSpaceManager;
        private static MappingStorageManager mappingStorageManager;
        private static SyncHistoryDbManager syncHistoryDbManager;
        private static PasswordStorageManager passwordStorageManager;

        public static IDbConnectionProvidersManager DbConnectionProvidersManager
        {
            get
            {
                // The outer check avoids taking the lock on every read; the inner check inside the
                // lock stops two threads that both saw null from creating two instances.
                if(dbConnectionProvidersManager == null)
                {
                    // Each property locks on the Type object of its own manager class, so creating
                    // different managers does not serialize on one shared lock.
                    lock (typeof(DbConnectionProvidersManager))
                    {
                        if (dbConnectionProvidersManager == null)
                        {
                            dbConnectionProvidersManager = new DbConnectionProvidersManager();
                        }
                    }
                }

                return dbConnectionProvidersManager;
            }
        }

        public static IExecutionStorageManager ExecutionStorageManager
        {
            get
            {
                if (executionStorageManager == null)
                {
                    lock (typeof(ExecutionStorageManager))
                    {
                        if (executionStorageManager == null)
                        {
                            // Reading DbConnectionProvidersManager here creates the provider
                            // manager on demand, taking its lock while this one is still held.
                            executionStorageManager = new ExecutionStorageManager(DbConnectionProvidersManager.ExecutionDataDbConnectionProvider);
                        }
                    }
                }

                return executionStorageManager;
            }
        }

        public static IConnectorSpaceManager ConnectorSpaceManager
        {
            get
            {
                if (connectorSpaceManager == null)
                {
                    lock (typeof(ConnectorSpaceManager))
                    {
                        if (connectorSpaceManager == null)
                        {
                            connectorSpaceManager = new ConnectorSpaceManager(DbConnectionProvidersManager.ExecutionDataDbConnectionProvider);
                        }
                    }
                }

                return connectorSpaceManager;
            }
        }

        public static IMappingStorageManager MappingStorageManager
        {
            get
            {
                if (mappingStorageManager == null)
                {
                    lock (typeof(MappingStorageManager))
                    {
                        if (mappingStorageManager == null)
                        {
                            mappingStorageManager = new MappingStorageManager(DbConnectionProvidersManager.ExecutionDataDbConnectionProvider);
                        }
                    }
                }

                return mappingStorageManager;
            }
        }

        public static ISyncHistoryDbManager SyncHistoryDbManager
        {
            get
            {
                if (syncHistoryDbManager == null)
                {
                    lock (typeof(SyncHistoryDbManager))
                    {
                        if (syncHistoryDbManager == null)
                        {
                            // Going through the ExecutionStorageManager property creates the
                            // execution storage manager first if it does not exist yet, and both
                            // managers are given the same execution-data provider.
                            syncHistoryDbManager = new SyncHistoryDbManager(DbConnectionProvidersManager.ExecutionDataDbConnectionProvider, ExecutionStorageManager);
                        }
                    }
                }

                return syncHistoryDbManager;
            }
        }

        public static IPasswordStorageManager PasswordStorageManager
        {
            get
            {
                if (passwordStorageManager == null)
                {
                    lock (typeof(PasswordStorageManager))
                    {
                        if (passwordStorageManager == null)
                        {
                            // The new instance is registered with the versioning manager under
                            // PasswordSync inside the lock, so registration happens only once,
                            // when the instance is first created.
                            passwordStorageManager = new PasswordStorageManager(DbConnectionProvidersManager.ConfigurationDbConnectionProvider, DbConnectionProvidersManager.ExecutionDataDbConnectionProvider);
                            ((IVersioningItemRegistrator)ConfigManagers.VersioningManager).RegisterItem(VersioningItemType.PasswordSync, passwordStorageManager);
                        }
                    }
                }

                return passwordStorageManager;
            }
        }
    }
}
