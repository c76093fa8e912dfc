/*
 * Builds the run contexts that workflow and mapping executions run against, either for a new run
 * (client, client quick or scheduled) or for applying the stored results of an earlier run by its
 * id. Each public entry point turns the caller's flags into an execution mode, the scheduled,
 * quick and unmapping booleans and, for workflows, a step filter, then hands off to one of two
 * private builders. Those builders read the current configuration from the managers into new
 * caches on every call, so each context works from a snapshot taken when it was created. The apply
 * paths first load the earlier run from sync history and reject it if it is missing, failed or
 * already finished.
 */
using System;
using System.Collections.Generic;

using NLog;

using Torritix.QuickConnect.ConfigurationManagers;
using Torritix.QuickConnect.ConnectorSpace;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.Server.Execution.MappingExecution;
using Torritix.QuickConnect.MappingStorage;
using Torritix.QuickConnect.Server.Execution.WorkflowExecution;
using Torritix.QuickConnect.SyncHistory;

namespace Torritix.QuickConnect.Server.Execution
{
	internal class RunContextFactory
	{
		/// <summary>
		/// These managers are shared by every context this factory creates, but no cache is kept
		/// between calls: each factory method builds its own caches.
		/// </summary>
		readonly ISyncHistoryManager syncHistoryManager;
		readonly IWorkflowConfigManager workflowConfigManager;
		readonly ILinkedConnectionsPairConfigManager connectionPairsConfigManager;
		readonly IConnectionConfigManager connectionConfigManager;
		readonly IExecutionStorageManager executionStorageManager;
		readonly IConnectorSpaceManager connectorSpaceManager;
		readonly IMappingStorageManager mappingStorageManager;
		readonly IConnectorConnectionProvider connectorConnectionProvider;

        private static readonly Logger log = LogManager.GetCurrentClassLogger();

		public RunContextFactory(ISyncHistoryManager syncHistoryManager,
			IWorkflowConfigManager workflowConfigManager,
			ILinkedConnectionsPairConfigManager connectionPairsConfigManager,
			IConnectionConfigManager connectionConfigManager,
			IExecutionStorageManager executionStorageManager,
			IConnectorSpaceManager connectorSpaceManager,
			IMappingStorageManager mappingStorageManager,
			IConnectorConnectionProvider connectorConnectionProvider)
		{
			this.syncHistoryManager = syncHistoryManager;
			this.workflowConfigManager = workflowConfigManager;
			this.connectionPairsConfigManager = connectionPairsConfigManager;
			this.connectionConfigManager = connectionConfigManager;
			this.executionStorageManager = executionStorageManager;
			this.connectorSpaceManager = connectorSpaceManager;
			this.mappingStorageManager = mappingStorageManager;
			this.connectorConnectionProvider = connectorConnectionProvider;
		}

		public IWorkflowRunContext CreateWorkflowRunContextForNewClientRun(
			Guid workflowId,
			IList<Guid> stepsFilter,
			bool commitChanges)
		{
			// The lambda captures the caller's list, so a null list lets every step run. With
			// commitChanges false the run uses TestMode instead of Full.
			Func<WorkflowStep, bool> stepFilter = step => StepFilterForClientRun(stepsFilter, step);
			ExecutionMode mode = commitChanges ? ExecutionMode.Full : ExecutionMode.TestMode;

			// Positional flags: isScheduledRun false, isQuickRun false.
			return this.CreateWorkflowRunContextForNewRun(workflowId, false, false, stepFilter, mode);
		}

		public IWorkflowRunContext CreateWorkflowRunContextForNewClientQuickRun(
			Guid workflowId,
			IList<Guid> stepsFilter,
			bool commitChanges)
		{
			Func<WorkflowStep, bool> stepFilter = step => StepFilterForClientRun(stepsFilter, step);
			ExecutionMode mode = commitChanges ? ExecutionMode.Full : ExecutionMode.TestMode;

			// This differs from CreateWorkflowRunContextForNewClientRun only in passing isQuickRun
			// as true.
			return this.CreateWorkflowRunContextForNewRun(workflowId, false, true, stepFilter, mode);
		}

		public IWorkflowRunContext CreateWorkflowRunContextForScheduledRun(Guid workflowId)
		{
			// Scheduled runs take no client step list; they keep only steps whose RunByScheduler
			// is set, and they always run in Full mode.
			return this.CreateWorkflowRunContextForNewRun(workflowId, true, false, StepFilterForScheduledRun, ExecutionMode.Full);
		}

		public IWorkflowRunContext CreateWorkflowRunContextForApply(long runId)
		{
			// The run is checked before its configuration is read, so a missing, failed or
			// finished run throws its own message before any configuration lookup.
			IWorkflowSyncHistoryRun workflowRun = GetWorkflowSyncHistoryRun(runId, this.syncHistoryManager);

			Workflow workflowConfig = GetWorkflowRunConfig(runId, this.syncHistoryManager);

			// The apply context gets the configuration saved with the run rather than the current
			// workflow configuration. It receives only the storage and connector caches, and no
			// connections, pairs or used-attributes caches.
			return new WorkflowRunContextForApply(workflowRun, workflowConfig)
			                                                  	{
			                                                  		SyncHistoryManager = this.syncHistoryManager,
			                                                  		ExecutionStorageManager = this.executionStorageManager,
			                                                  		ConnectorSpacesCache = new ConnectorSpacesCache(this.connectorSpaceManager),
			                                                  		MappingStoragesCache = new MappingStoragesCache(this.mappingStorageManager),
			                                                  		ConnectedConnectorsCache = new ConnectedConnectorsCache(this.connectorConnectionProvider)
			                                                  	};
		}

		public IMappingRunContext CreateMappingRunContextForNewClentRun(Guid connectionsPairId, Guid typesPairId, bool isUnmappingRun, bool commitChanges)
		{
			ExecutionMode mode = commitChanges ? ExecutionMode.Full : ExecutionMode.TestMode;

			// Positional flags: isScheduledRun false, isUnmappingRun passed through, isQuickRun
			// false.
			return this.CreateMappingRunContextForNewRun(connectionsPairId, typesPairId, false, isUnmappingRun,false, mode);
		}

		public IMappingRunContext CreateMappingQuickRunContextForNewClentRun(Guid connectionsPairId, Guid typesPairId, bool isUnmappingRun, bool commitChanges)
		{
			ExecutionMode mode = commitChanges ? ExecutionMode.Full : ExecutionMode.TestMode;

			return this.CreateMappingRunContextForNewRun(connectionsPairId, typesPairId, false, isUnmappingRun, true, mode);
		}

		public IMappingRunContext CreateMappingRunContextForScheduledRun(Guid connectionsPairId, Guid typesPairId)
		{
			// Scheduled mapping runs are never unmapping or quick runs and always use Full mode.
			return this.CreateMappingRunContextForNewRun(connectionsPairId, typesPairId, true, false, false, ExecutionMode.Full);
		}
		
		IMappingRunContext CreateMappingRunContextForNewRun(Guid connectionsPairId, Guid typesPairId, bool isScheduledRun, bool isUnmappingRun, bool isQuickRun, ExecutionMode mode)
		{
			// Every linked connections pair is enumerated to build the cache, and only then is the
			// requested pair looked up in it.
			ConnectionPairsCache connectionPairsCache = new ConnectionPairsCache(this.connectionPairsConfigManager.EnumerateLinkedConnectionsPairs());
			LinkedConnectionsPair connectionsPair = connectionPairsCache.GetConnectionsPair(connectionsPairId);
			LinkedObjectTypesPair objectTypesPair;
			// An unknown object types pair id within the pair ends the call with an
			// InvalidOperationException that names the id.
			if (!connectionsPair.LinkedObjectTypePairs.TryGetValue(typesPairId, out objectTypesPair))
			{
				throw new InvalidOperationException(string.Format("Object types pair with id '{0}' is not found.", typesPairId));
			}

			ConnectionsCache connectionsCache = new ConnectionsCache(this.connectionConfigManager.EnumerateConnections());

			// One connectors cache instance is given to both the context and the
			// UsedAttributesCache, so both work with the same set of connected connectors.
			ConnectedConnectorsCache connectorsCache = new ConnectedConnectorsCache(this.connectorConnectionProvider);

			return new MappingRunContextForNewRun(objectTypesPair, mode, isScheduledRun, isUnmappingRun, isQuickRun)
			{
				SyncHistoryManager = this.syncHistoryManager,
				ExecutionStorageManager = this.executionStorageManager,
				MappingStorageManager = this.mappingStorageManager,
				ConnectorSpacesCache = new ConnectorSpacesCache(this.connectorSpaceManager),
				ConnectedConnectorsCache = connectorsCache,
				ConnectionsCache = connectionsCache,
				ConnectorConfigsCache = new ConnectorConfigsCache(Providers.ConnectorProvidersFactory),
				UsedAttributesCache = new UsedAttributesCache(
					this.workflowConfigManager.EnumerateWorkflows(),
					connectionsCache,
					connectionPairsCache,
					Managers.PasswordConfigurationManager.ReadPasswordSynchRules(),
					connectorsCache)
			};
		}
		
		public IMappingRunContext CreateMappingRunContextForApply(long runId)
		{
			// The checks run in order: missing, then failed, then finished. A run that is both
			// failed and finished therefore reports the failure message, not the already-applied
			// one.
			IMappingSyncHistoryRun mappingRun = this.syncHistoryManager.GetMappingRun(runId);
			if (mappingRun == null)
			{
				throw new InvalidOperationException(string.Format("RunId [Id: {0}] is not found!", runId));
			}
			if (mappingRun.Status == RunStatus.Failed)
			{
				throw new InvalidOperationException(string.Format("Mapping execution has failed with error: {0}. Data can't be applied!", mappingRun.ErrorMessage));
			}
			if (mappingRun.IsFinished)
			{
				throw new

					InvalidOperationException("Applied data can't be applied once more!");
			}

			return new MappingRunContextForApply(mappingRun)
			                                                  	{
			                                                  		ExecutionStorageManager = this.executionStorageManager,
			                                                  		MappingStorageManager = this.mappingStorageManager,
			                                                  		ConnectorSpacesCache = new ConnectorSpacesCache(this.connectorSpaceManager),
			                                                  		ConnectedConnectorsCache = new ConnectedConnectorsCache(this.connectorConnectionProvider)
			                                                  	};
		}

		IWorkflowRunContext CreateWorkflowRunContextForNewRun(Guid workflowId, bool isScheduledRun, bool isQuickRun, Func<WorkflowStep, bool> stepFilter, ExecutionMode mode)
		{
			// The workflow is resolved from a cache built from a fresh enumeration, so
			// configuration edits made after this point do not reach this run.
			WorkflowsCache workflowsCache = new WorkflowsCache(this.workflowConfigManager.EnumerateWorkflows());
			Workflow workflow = workflowsCache.GetWorkflow(workflowId);

			ConnectionsCache connectionsCache = new ConnectionsCache(this.connectionConfigManager.EnumerateConnections());
			ConnectionPairsCache connectionPairsCache = new ConnectionPairsCache(this.connectionPairsConfigManager.EnumerateLinkedConnectionsPairs());

			// This connectors cache is shared between the context and its UsedAttributesCache, as
			// in the mapping builder. The WorkflowsCache is likewise reused instead of enumerating
			// workflows a second time.
			ConnectedConnectorsCache connectorsCache = new ConnectedConnectorsCache(this.connectorConnectionProvider);

			return new WorkflowRunContextForNewRun(workflow, stepFilter, mode, isScheduledRun, isQuickRun)
			                                       	{
			                                       		SyncHistoryManager = this.syncHistoryManager,
			                                       		ExecutionStorageManager = this.executionStorageManager,
			                                       		ConnectorSpacesCache = new ConnectorSpacesCache(this.connectorSpaceManager),
			                                       		MappingStoragesCache = new MappingStoragesCache(this.mappingStorageManager),
			                                       		ConnectedConnectorsCache = connectorsCache,
			                                       		ConnectionsCache = connectionsCache,
														ConnectorConfigsCache = new ConnectorConfigsCache(Providers.ConnectorProvidersFactory),
			                                       		ConnectionPairsCache = connectionPairsCache,
			                                       		UsedAttributesCache = new UsedAttributesCache(
			                                       			workflowsCache,
			                                       			connectionsCache,
			                                       			connectionPairsCache,
			                                       			Managers.PasswordConfigurationManager.ReadPasswordSynchRules(),
			                                       			connectorsCache)
			                                       	};
		}

	    /// <summary>
	    /// Returns true when the list is null or holds the step id. For example, with a list of
	    /// {A}, step B returns false and is logged at Debug level.
	    /// </summary>
	    static bool StepFilterForClientRun(IList<Guid> stepsFilter, WorkflowStep step)
		{
			if (stepsFilter != null && !stepsFilter.Contains(step.Id))
			{
				log.Debug("stepsFilter doesn't contain step. step.Id [{0}], step.Name [{1}]", step.Id, step.Name);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Used directly as the Func&lt;WorkflowStep, bool&gt; method group; steps that are not
		/// marked for the scheduler are skipped and logged.
		/// </summary>
		static bool StepFilterForScheduledRun(WorkflowStep step)
		{
			if (!step.RunByScheduler)
			{
				log.Debug("step.RunByScheduler = false. step.Id [{0}], step.Name [{1}]", step.Id, step.Name);
				return false;
			}

			return true;
		}

		/// <summary>
		/// This performs the same three checks, in the same order, as
		/// CreateMappingRunContextForApply, but against workflow runs in sync history.
		/// </summary>
		static IWorkflowSyncHistoryRun GetWorkflowSyncHistoryRun(long runId, ISyncHistoryManager syncHistoryManager)
		{
			IWorkflowSyncHistoryRun workflowRun = syncHistoryManager.GetWorkflowRun(runId);
			if (workflowRun == null)
			{
				throw new InvalidOperationException(string.Format("RunId [Id: {0}] is not found!", runId));
			}
			if (workflowRun.Status == RunStatus.Failed)
			{
				throw new InvalidOperationException(string.Format("Workflow execution has failed with error: {0}. Data can't be applied!", workflowRun.ErrorMessage));
			}
			if (workflowRun.IsFinished)
			{
				throw new

					InvalidOperationException("Applied data can't be applied once more!");
			}

			return workflowRun;
		}

		/// <summary>
		/// The configuration is fetched per run id from sync history, not from the workflow config
		/// manager. A null result throws.
		/// </summary>
		static Workflow GetWorkflowRunConfig(long runId, ISyncHistoryManager syncHistoryManager)
		{
			Workflow workflowConfig = syncHistoryManager.GetWorkflowRunConfiguration(runId);
			if (workflowConfig == null)
			{
				throw new InvalidOperationException(
					string.Format("Workflow configuration for RunId [Id: {0}] is not found!", runId));
			}

			return workflowConfig;
		}
	}
}
