/*
 * Brings the service up in two phases and reports each stage through ExecutionProgress. Start logs
 * environment details, configures the environment and database, and opens the service hosts. The
 * parts that need the database are started by OnDbStateChanged: event wiring between managers,
 * scheduling, connection points, the first password sync, configuration versioning and the storage
 * collector. That call runs at once when the database is already available, or later when
 * ServiceEnvironment raises DbStateChanged. Stop takes these down in roughly reverse order and
 * waits up to 15 seconds for active runs. Startup failures are logged and reported as
 * ExecutionFailed instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

using Torritix.QuickConnect.ConfigurationManagers;
using Torritix.QuickConnect.QcProjects.ConfigurationVersioning;
using Torritix.QuickConnect.Server.Execution;
using static Torritix.QuickConnect.Server.Providers;
using Torritix.QuickConnect.Server.ServiceEnvironments;
using Torritix.QuickConnect.Server.SyncHistory;
using Torritix.QuickConnect.ServerCommon;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModelPublic;
using NLog;

using File = System.IO.File;
using Torritix.QuickConnect.QcPasswordService;

namespace Torritix.QuickConnect.Server
{
   internal partial class QuickConnectServer : MarshalByRefObject
   {
      /// <summary>
      /// Shared by all instances; the Debug "{" and "}" entries mark where a method is entered and
      /// left.
      /// </summary>
      static Logger log = LogManager.GetCurrentClassLogger();

      #region public delegates

      /// <summary>
      /// Raised at each stage of Start and Stop; the message is set only when Start reports
      /// ExecutionFailed, otherwise it is null.
      /// </summary>
      public event EventHandler<ServiceExecutionEventArgs> ExecutionProgress;

      #endregion

      /// <summary>
      /// A lease whose InitialLeaseTime is zero never expires, so the remoting proxy held in the
      /// other application domain stays valid for the life of the service.
      /// </summary>
      public override object InitializeLifetimeService()
      {
         var lease = (System.Runtime.Remoting.Lifetime.ILease)base.InitializeLifetimeService();
         // Lease properties can only be changed while the lease is still in its Initial state.
         if (lease.CurrentState == System.Runtime.Remoting.Lifetime.LeaseState.Initial)
         {
            lease.InitialLeaseTime = TimeSpan.Zero;
         }
         return lease;
      }

       #region public methods

      public void Start()
      {
	      log.Debug("{");
	      try
	      {
		      LogEnvironmentInfo();

		      ServiceEnvironment.Initialize();
		      Managers.ServiceEnvironmentConfigurator.ConfigurateDb();

		      // Progress monitoring is started before the first OnExecutionProgress call below.
		      StartServiceExecutionProgressMonitoring();

		      OnExecutionProgress(ServiceExecutionStage.EnvironmentConfiguration);

		      Managers.ServiceHostManager.OpenConfigurationHost();
		      Managers.ServiceHostManager.Open();

				OnExecutionProgress(ServiceExecutionStage.Initialization);

				// When the database is not ready yet, the database-dependent startup is deferred
				// to the DbStateChanged event; OnDbStateChanged checks availability again because
				// the event can also report that the database has gone.
				if (ServiceEnvironment.Instance.DbIsAvailable)
				{
					OnDbStateChanged();
				}
				else
				{
					ServiceEnvironment.Instance.DbStateChanged += OnDbStateChanged;
				}
	      }
	      catch (Exception ex)
	      {
		      // The exception is not rethrown, so the thread started by the runner ends normally
		      // and the failure is visible only through the log and the ExecutionFailed stage.
		      log.ErrorException("Error!", ex);
		      OnExecutionProgress(ServiceExecutionStage.ExecutionFailed, ServerCommon.Utils.BuildExceptionMessage(ex));
	      }
	      finally
	      {
		      log.Debug("}");
	      }
      }

      public void Stop()
      {
         ConfigManagers.VersioningManager.Close();
			// Unsubscribing early keeps a late database state change from starting components
			// while shutdown is under way.
			ServiceEnvironment.Instance.DbStateChanged -= OnDbStateChanged;
	      StopConnectionPointManager();
         StopScheduling();
         StopStorageCollector();

         // StopAllRuns yields wait handles; the result of WaitAll is ignored, so shutdown carries
         // on after 15000 ms even if some runs are still active.
         WaitHandle.WaitAll(Managers.ExecutionManager.StopAllRuns(), 15000);

         // Handlers are detached only after the wait, so progress and operation events raised
         // while runs wind down still reach sync history and the event log.
         StopExecutionMonitoring();

         Managers.ServiceHostManager.Close();
         Managers.ServiceHostManager.CloseConfigurationHost();

         // ExecutionStopping is raised while progress monitoring is still running, just before it
         // is stopped.
         OnExecutionProgress(ServiceExecutionStage.ExecutionStopping);
         StopServiceExecutionProgressMonitoring();
      }

      #endregion

      #region private methods

      private void OnExecutionProgress(ServiceExecutionStage stage)
      {
         OnExecutionProgress(stage, null);
      }

      private void OnExecutionProgress(ServiceExecutionStage stage, string message)
      {
         // Copying the delegate to a local keeps a concurrent unsubscribe between the null check
         // and the call from causing a null reference.
         var eh = ExecutionProgress;
         if (eh != null)
         {
            var e = new ServiceExecutionEventArgs(stage, message);
            eh(this, e);
         }
      }

      /// <summary>
      /// The same scheduler handler is registered for mapping, workflow and sync-history-clearing schedule changes, so an
      /// edit to any of the three reschedules.
      /// </summary>
      private void StartScheduling()
      {
	log.Debug("{");
	try
            {
	ConfigManagers.VersioningManager.RegisterHandler(VersioningItemType.MappingSchedule,
												new EventHandler<VersioningManagerEventArgs>(Managers.SchedulerManager.OnScheduleConfigurationChanged));
         ConfigManagers.VersioningManager.RegisterHandler(VersioningItemType.WorkflowSchedule,
                                              new EventHandler<VersioningManagerEventArgs>(Managers.SchedulerManager.OnScheduleConfigurationChanged));
         ConfigManagers.VersioningManager.RegisterHandler(VersioningItemType.ClearSyncHistorySchedule,
                                              new EventHandler<VersioningManagerEventArgs>(Managers.SchedulerManager.OnScheduleConfigurationChanged));
	}
	finally
	{
		log.Debug("}");
	}
}

      private void StopScheduling()
      {
      }

      /// <summary>
      /// Routes execution-manager events to the sync-history, mail and event-log managers, and the
      /// password and sync-history-clearing events to the event log. StopExecutionMonitoring must
      /// remove each of these subscriptions, otherwise the handler keeps receiving events after
      /// shutdown.
      /// </summary>
      private void StartExecutionMonitoring()
      {
	log.Debug("{");
	try
	{
		IExecutionManager executionManager = Managers.ExecutionManager;
			 var syncHistoryManager = Managers.SyncHistoryManager;
         var eventLogManager = Managers.EventLogManager;
         var mailSendManager = Managers.MailSendManager;

         // A multicast delegate calls its handlers in subscription order, so
         // WorkflowsExecutionProgress reaches sync history first, then mail, then the event log
         // added below.
         executionManager.WorkflowsExecutionProgress += syncHistoryManager.WorkflowsExecutionProgressHandler;
         executionManager.WorkflowsExecutionProgress += mailSendManager.WorkflowsExecutionProgressHandler;
         executionManager.WorkflowsOperations += syncHistoryManager.WorkflowsOperationsHandler;
         executionManager.WorkflowsMappingOperations += syncHistoryManager.WorkflowsMappingOperationsHandler;
         executionManager.MappingsExecutionProgress += syncHistoryManager.MappingsExecutionProgressHandler;
         executionManager.MappingsMappingOperations += syncHistoryManager.MappingsMappingOperationsHandler;

			executionManager.WorkflowsExecutionProgress += eventLogManager.WorkflowsExecutionProgressHandler;
			executionManager.WorkflowsOperations += eventLogManager.WorkflowsOperationsHandler;
			executionManager.WorkflowsMappingOperations += eventLogManager.WorkflowsMappingOperationsHandler;
         executionManager.MappingsExecutionProgress += eventLogManager.MappingsExecutionProgressHandler;
         executionManager.MappingsMappingOperations += eventLogManager.MappingsMappingOperationsHandler;

         // A static event reached through the type itself rather than through a manager instance.
         ArsAndAdUsersOperations.OperationProgress += eventLogManager.PasswordManagerOperationProgress;

         Managers.PasswordSynchronizationManager.PasswordApplyingEvent += eventLogManager.PasswordServiceOperationProgress;
         Managers.PasswordSynchronizationManager.PasswordRequestProcessingEvent += eventLogManager.PasswordServiceRequestProcessing;

         ManualMappingManager manualMappingManager = Managers.ManualMappingManager;
         // Counter changes from manual (test-mode) mapping go only to sync history.
         manualMappingManager.MappingCountersChanged += syncHistoryManager.TestModeMappingCountersChangedHandler;

			Managers.ClearSyncHistoryManager.SyncHistoryClearEvent += eventLogManager.SyncHistoryClearProgress;
	}
	finally
	{
		log.Debug("}");
	}
}

      /// <summary>
      /// Stop calls this even when the database never became available; if these are field-like
      /// events, removing a handler that was never added leaves them unchanged.
      /// </summary>
      private void StopExecutionMonitoring()
      {
	log.Debug("{");
	try
	{
		IExecutionManager executionManager = Managers.ExecutionManager;
			 var syncHistoryManager = Managers.SyncHistoryManager;
         var eventLogManager = Managers.EventLogManager;
         var mailSendManager = Managers.MailSendManager;

         executionManager.WorkflowsExecutionProgress -= syncHistoryManager.WorkflowsExecutionProgressHandler;
			executionManager.WorkflowsExecutionProgress -= mailSendManager.WorkflowsExecutionProgressHandler;
			executionManager.WorkflowsOperations -= syncHistoryManager.WorkflowsOperationsHandler;
			executionManager.WorkflowsMappingOperations -= syncHistoryManager.WorkflowsMappingOperationsHandler;
         executionManager.MappingsExecutionProgress -= syncHistoryManager.MappingsExecutionProgressHandler;
         executionManager.MappingsMappingOperations -= syncHistoryManager.MappingsMappingOperationsHandler;

			executionManager.WorkflowsExecutionProgress -= eventLogManager.WorkflowsExecutionProgressHandler;
			executionManager.WorkflowsOperations -= eventLogManager.WorkflowsOperationsHandler;
			executionManager.WorkflowsMappingOperations -= eventLogManager.WorkflowsMappingOperationsHandler;
         executionManager.MappingsExecutionProgress -= eventLogManager.MappingsExecutionProgressHandler;
         executionManager.MappingsMappingOperations -= eventLogManager.MappingsMappingOperationsHandler;

         ManualMappingManager manualMappingManager = Managers.ManualMappingManager;
         manualMappingManager.MappingCountersChanged -= syncHistoryManager.TestModeMappingCountersChangedHandler;

         ArsAndAdUsersOperations.OperationProgress -= Managers.EventLogManager.PasswordManagerOperationProgress;

         Managers.PasswordSynchronizationManager.PasswordApplyingEvent -= eventLogManager.PasswordServiceOperationProgress;
         Managers.PasswordSynchronizationManager.PasswordRequestProcessingEvent -= eventLogManager.PasswordServiceRequestProcessing;

			Managers.ClearSyncHistoryManager.SyncHistoryClearEvent -= eventLogManager.SyncHistoryClearProgress;
	}
	finally
	{
		log.Debug("}");
	}
}

      private void StartConnectionPointManager()
      {
	log.Debug("{");
	      try
	      {
		      // The manager is started before its connection points are updated; the stop
		      // counterpart only calls Close.
		      Managers.ConnectionPointManager.Start();
		      Managers.ConnectionPointManager.UpdateConnectionPoints();
	      }
	finally
	{
		log.Debug("}");
	}
}

      private void StopConnectionPointManager()
      {
	log.Debug("{");
	try
	{
		Managers.ConnectionPointManager.Close();
	}
	finally
	{
		log.Debug("}");
	}
}

	   private void StartPasswordServiceIntialRun()
	   {
		   log.Debug("{");
		   try
		   {
			   // Queues one password synchronization each time the database-available path in
			   // OnDbStateChanged runs.
			   Managers.PasswordSynchronizationManager.EnqueueSynchronization();
		   }
		   finally
		   {
			   log.Debug("}");
		   }
	   }

      private void StartStorageCollector()
      {
         log.Debug("{");
         try
         {
            // Started last in OnDbStateChanged; Stop closes it before waiting for runs to end.
            Managers.DbStorageCollector.Start();
         }
         finally
         {
            log.Debug("}");
         }
      }

      private void StopStorageCollector()
      {
         log.Debug("{");
         try
         {
            Managers.DbStorageCollector.Close();
         }
         finally
         {
            log.Debug("}");
         }
      }

      /// <summary>
      /// Runs directly from Start and also as the DbStateChanged handler, so it acts only when the
      /// database is available. Execution monitoring is wired before scheduling and connection
      /// points start. The schedule handlers are registered in StartScheduling before the
      /// versioning manager is started and refreshed.
      /// </summary>
      private void OnDbStateChanged()
      {
         if (ServiceEnvironment.Instance.DbIsAvailable)
         {
			 WriteLicenseInformation();
            StartExecutionMonitoring();
            StartScheduling();
            StartConnectionPointManager();
            StartPasswordServiceIntialRun();
            ConfigManagers.VersioningManager.Start();
            ConfigManagers.VersioningManager.RefreshNow();

			   StartStorageCollector();
         }
      }

      /// <summary>
      /// Diagnostics only. Any exception is logged at debug level and swallowed so it cannot abort
      /// Start; a failure while listing modules also skips the connector list.
      /// </summary>
      private static void LogEnvironmentInfo()
      {
	      try
	      {
		      log.Info("MachineName: {0}", Environment.MachineName);
		      log.Info("OSVersion: {0}", Environment.OSVersion.ToString());
		      log.Info("SystemDirectory: {0}", Environment.SystemDirectory);
		      log.Info("ProcessorCount: {0}", Environment.ProcessorCount);
		      log.Info("UserName: {0}", Environment.UserName);
		      log.Info("UserDomainName: {0}", Environment.UserDomainName);
		      log.Info(".NET Version: {0}", Environment.Version.ToString());

		      WriteModulesList();
		      WriteConnectorInfos();
	      }
	      catch (Exception ex)
	      {
		      log.DebugException(string.Empty, ex);
	      }
      }

      private static void WriteModulesList()
      {
	      log.Info("Loaded modules:");
	      // ToArray takes a snapshot of the loaded modules before logging them.
	      var modules = Process.GetCurrentProcess().Modules.Cast<ProcessModule>().ToArray();
	      foreach (var m in modules)
	      {
		      log.Info("{0}", m.FileVersionInfo);
	      }
      }

      private static void WriteConnectorInfos()
      {
	      log.Info("Found connectors:");
	      List<QcConnectorInfo> connectorInfos = LocalConnectorProvider.GetConnectorInfos();
	      // Sorted in place with ConnectorInfoComparer, so connectors are logged in that
	      // comparer's order.
	      connectorInfos.Sort(ConnectorInfoComparer.Instance);
	      foreach (QcConnectorInfo connectorInfo in connectorInfos)
	      {
		      log.Info("Id={0}, Name={1}, Version={2}, ConnectorPack={3}, ConnectorPackVersion={4}", connectorInfo.Id,
		               connectorInfo.Name, connectorInfo.Version, connectorInfo.ConnectorPack,
		               connectorInfo.ConnectorPackVersion);
	      }
      }

		/// <summary>
		/// Logs one line per license entry. Errors are swallowed at debug level, so the
		/// database-dependent startup continues even if license data cannot be read.
		/// </summary>
		private static void WriteLicenseInformation()
		{
			log.Debug("{");
			try
			{
				var licenseInformation = Managers.LicenseManager.GetLicenseInformation();
				log.Info("License Information:");
				foreach (var info in licenseInformation)
				{
					log.Info("ConnectorPackName={0}, ConnectorPackVersion={1}, IsNotLicensed={2}, LicenseMeanUsed={3}, LicenseLastUsed={4}",
								info.ConnectorInfo.ConnectorPack, info.ConnectorInfo.ConnectorPackVersion, info.ConnectorInfo.IsNotLicensed, 
								info.ImportedObjects.MeanValue, info.ImportedObjects.LastValue);
				}
			}
			catch (Exception ex)
			{
				log.DebugException(string.Empty, ex);
			}
			finally
			{
				log.Debug("}");
			}
		}

       #endregion
   }
}
