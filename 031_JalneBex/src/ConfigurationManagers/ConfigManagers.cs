/*
 * Lazily creates one process-wide instance of each configuration manager behind static
 * interface-typed properties, using double-checked locking on a per-manager type object. The
 * workflow, workflow schedule, connection, mapping schedule and clear-sync-history schedule
 * managers are registered with the shared VersioningManager right after construction. The others
 * are not registered. Managers that depend on a schedule manager get it through that manager's
 * property, so the schedule manager is built and registered first. The `as` casts back to the
 * concrete class succeed because each backing field only holds that class.
 */
using JalneBex.Common;
using JalneBex.QcProjects.ConfigurationVersioning;
using JalneBex.QcProjects.DbConfiguration;
using static JalneBex.QcProjects.DbManagers;
using JalneBex.Scheduling;
using Object = System.Object;

namespace JalneBex.ConfigurationManagers
{
	public static class ConfigManagers
	{
		private static WorkflowConfigManager workflowConfigManager;

		public static IWorkflowConfigManager WorkflowConfigManager
		{
			get
			{
				if (workflowConfigManager == null)
				{
					// The second null check inside the lock stops two threads that both saw null
					// from each building an instance.
					lock (typeof(WorkflowConfigManager))
						if (workflowConfigManager == null)
						{
							// Reading WorkflowScheduleConfigManager here creates and registers the
							// schedule manager first if needed, while this getter still holds its
							// own lock.
							workflowConfigManager = new WorkflowConfigManager(DbConnectionProvidersManager.ConfigurationDbConnectionProvider, WorkflowScheduleConfigManager as WorkflowScheduleConfigManager);
							((IVersioningItemRegistrator)VersioningManager).RegisterItem(VersioningItemType.Workflows, workflowConfigManager);
						}
				}
				return workflowConfigManager;
			}
		}

		private static WorkflowScheduleConfigManager workflowScheduleConfigManager;

		public static IWorkflowScheduleConfigManager WorkflowScheduleConfigManager
		{
			get
			{
				if (workflowScheduleConfigManager == null)
				{
					lock (typeof(WorkflowScheduleConfigManager))
						if (workflowScheduleConfigManager == null)
						{
							// Registered under WorkflowSchedule immediately after the field is
							// assigned.
							workflowScheduleConfigManager = new WorkflowScheduleConfigManager(DbConnectionProvidersManager.ConfigurationDbConnectionProvider);
							((IVersioningItemRegistrator)VersioningManager).RegisterItem(VersioningItemType.WorkflowSchedule, workflowScheduleConfigManager);
						}
				}
				return workflowScheduleConfigManager;
			}
		}

		private static ConnectionConfigManager connectionConfigManager;
		public static IConnectionConfigManager ConnectionConfigManager
		{
			get
			{
				if (connectionConfigManager == null)
				{
					lock(typeof(ConnectionConfigManager))
						if (connectionConfigManager == null)
						{
							// Registered under Connections; the versioning manager is created on
							// first use here if no earlier getter created it.
							connectionConfigManager = new ConnectionConfigManager(DbConnectionProvidersManager.ConfigurationDbConnectionProvider);
							((IVersioningItemRegistrator)VersioningManager).RegisterItem(VersioningItemType.Connections, connectionConfigManager);
						}
					
				}
				return connectionConfigManager;
			}
		}

		private static LinkedConnectionsPairConfigManager linkedConnectionsPairConfigManager;
		public static ILinkedConnectionsPairConfigManager LinkedConnectionsPairConfigManager
		{
			get
			{
				if (linkedConnectionsPairConfigManager == null)
				{
					lock (typeof(LinkedConnectionsPairConfigManager))
						if (linkedConnectionsPairConfigManager == null)
						{
							// Not registered with the versioning manager, unlike the mapping
							// schedule manager it depends on.
							linkedConnectionsPairConfigManager = new LinkedConnectionsPairConfigManager(DbConnectionProvidersManager.ConfigurationDbConnectionProvider, MappingScheduleConfigManager as MappingScheduleConfigManager);
						}
				}
				return linkedConnectionsPairConfigManager;
			}
		}

		private static MappingScheduleConfigManager mappingScheduleConfigManager;
		public static IMappingScheduleConfigManager MappingScheduleConfigManager
		{
			get
			{
				if (mappingScheduleConfigManager == null)
				{
					lock (typeof(MappingScheduleConfigManager))
						if (mappingScheduleConfigManager == null)
						{
							// Registered under MappingSchedule; LinkedConnectionsPairConfigManager
							// obtains this instance through this property.
							mappingScheduleConfigManager = new MappingScheduleConfigManager(DbConnectionProvidersManager.ConfigurationDbConnectionProvider);
							((IVersioningItemRegistrator)VersioningManager).RegisterItem(VersioningItemType.MappingSchedule, mappingScheduleConfigManager);
						}
				}
				return mappingScheduleConfigManager;
			}
		}

		private static ClearSyncHistorySettingsManager clearSyncHistorySettingsManager;
		public static IClearSyncHistorySettingsManager ClearSyncHistorySettingsManager
		{
			get
			{
				if (clearSyncHistorySettingsManager == null)
				{
					lock (typeof (ClearSyncHistorySettingsManager))
						if (clearSyncHistorySettingsManager == null)
						{
							// The settings manager is not registered itself; it gets the concrete
							// schedule manager so it can call the internal OnSettingsDeleted,
							// which raises the schedule item's VersionChanged.
							clearSyncHistorySettingsManager = new ClearSyncHistorySettingsManager(DbConnectionProvidersManager.ConfigurationDbConnectionProvider, ClearSyncHistoryScheduleManager as ClearSyncHistoryScheduleManager);
						}
				}
				return clearSyncHistorySettingsManager;
			}
		}

		private static ClearSyncHistoryScheduleManager clearSyncHistoryScheduleManager;
		public static IClearSyncHistoryScheduleManager ClearSyncHistoryScheduleManager
		{
			get
			{
				if (clearSyncHistoryScheduleManager == null)
				{
					lock (typeof (ClearSyncHistoryScheduleManager))
						if (clearSyncHistoryScheduleManager == null)
						{
							// Registered as the ClearSyncHistorySchedule item; this instance
							// raises VersionChanged on every save and on every settings deletion.
							clearSyncHistoryScheduleManager = new ClearSyncHistoryScheduleManager(DbConnectionProvidersManager.ConfigurationDbConnectionProvider);
							((IVersioningItemRegistrator)VersioningManager).RegisterItem(VersioningItemType.ClearSyncHistorySchedule, clearSyncHistoryScheduleManager);
						}
				}
				return clearSyncHistoryScheduleManager;
			}
		}

		private static VersioningManager versioningManager;
		public static IVersioningManager VersioningManager
		{
			get
			{
				if (versioningManager == null)
				{
					// Can first be reached from inside another manager's getter, which then holds
					// that manager's lock while this one is taken.
					lock (typeof(VersioningManager))
						if (versioningManager == null)
						{
							versioningManager = new VersioningManager();
						}

				}
				return versioningManager;
			}
		}

		private static DbConfigurationManager dbConfigurationManager;
		public static IDbConfigurationManager DbConfigurationManager
		{
			get
			{
				if (dbConfigurationManager == null)
				{
					lock (typeof(DbConfigurationManager))
						if (dbConfigurationManager == null)
						{
							// Built without a connection provider and not registered for
							// versioning.
							dbConfigurationManager = new DbConfigurationManager();
						}
				}
				return dbConfigurationManager;
			}
		}

	}

}
