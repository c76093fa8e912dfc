using Torritix.QuickConnect.QcDbConnection;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.ConnectorSpace;
using Torritix.QuickConnect.MappingStorage;
using Torritix.QuickConnect.SyncHistory;
using Torritix.QuickConnect.QcProjects.QcPasswordService;
using Torritix.QuickConnect.QcProjects.ConfigurationVersioning;
using Torritix.QuickConnect.ConfigurationManagers;

namespace Torritix.QuickConnect.QcProjects
{
  /// <summary>
  /// Utility class for creating instances of DB Managers.
  /// </summary>
  public static class DbManagers
  {
    private static DbConnectionProvidersManager dbConnectionProvidersManager;
    private static ExecutionStorageManager executionStorageManager;
    private static ConnectorSpaceManager connectorSpaceManager;
    private static MappingStorageManager mappingStorageManager;
    private static SyncHistoryDbManager syncHistoryDbManager;
    private static PasswordStorageManager passwordStorageManager;

    /// <summary>
    /// Gets current database connections provider.
    /// </summary>
    /// <value>Database connections provider manager.</value>
    /// <remarks>Database connections manager is created on the first call to this property.</remarks>
    public static IDbConnectionProvidersManager DbConnectionProvidersManager
    {
      get
      {
        // Double-checked lazy creation: the outer check avoids locking once the field is set. Each
        // property locks on its own type object.
        if (dbConnectionProvidersManager == null)
        {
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

    /// <summary>
    /// Gets manager for managing Execution storage storages.
    /// </summary>
    /// <value>Manager for managing Execution storage storages.</value>
    /// <remarks>Storage manager is created on the first call to this property.</remarks>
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
              // Reading DbConnectionProvidersManager here may create that manager first, taking
              // its lock while this one is held.
              executionStorageManager = new ExecutionStorageManager(DbConnectionProvidersManager.ExecutionDataDbConnectionProvider);
            }
          }
        }

        return executionStorageManager;
      }
    }

    /// <summary>
    /// Gets manager for managing CS storages.
    /// </summary>
    /// <value>Manager for managing CS storages.</value>
    /// <remarks>Storage manager is created on the first call to this property.</remarks>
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

    /// <summary>
    /// Gets manager for managing Mapping engine storages.
    /// </summary>
    /// <value>Manager for managing Mapping engine storages.</value>
    /// <remarks>Storage manager is created on the first call to this property.</remarks>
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

    /// <summary>
    /// Gets manager for managing sync history storages.
    /// </summary>
    /// <value>Manager for managing sync history storages.</value>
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
              // Needs ExecutionStorageManager, so creating this manager may first create that one
              // under its own lock.
              syncHistoryDbManager = new SyncHistoryDbManager(
                DbConnectionProvidersManager.ExecutionDataDbConnectionProvider,
                ExecutionStorageManager);
            }
          }
        }

        return syncHistoryDbManager;
      }
    }

    /// <summary>
    /// Gets manager for managing password storages.
    /// </summary>
    /// <value>Manager for managing password storages.</value>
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
              // The new manager is also registered with the versioning manager before other
              // threads can see it, because the field is set only inside the lock.
              passwordStorageManager = new PasswordStorageManager(
                DbConnectionProvidersManager.ConfigurationDbConnectionProvider,
                DbConnectionProvidersManager.ExecutionDataDbConnectionProvider);

              ((IVersioningItemRegistrator)ConfigManagers.VersioningManager).RegisterItem(VersioningItemType.PasswordSync, passwordStorageManager);
            }
          }
        }

        return passwordStorageManager;
      }
    }
  }
}
