using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.ConnectorSpace;
using Torritix.QuickConnect.Calculators;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.MappingStorage;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.SyncHistory;

namespace Torritix.QuickConnect.Server.Execution.WorkflowExecution
{
    /// <summary>
    /// Shared base of the workflow run contexts: the run facts are read from the history run that
    /// the subclass supplies; the managers and caches are set by the run context factory.
    /// </summary>
    internal abstract class WorkflowRunContextBase : DynamicRunContext, IWorkflowRunContext
    {
        private readonly Workflow workflow;

        protected WorkflowRunContextBase(Workflow workflow)
        {
            this.workflow = workflow;
        }

        internal ISyncHistoryManager SyncHistoryManager { get; set; }

        internal IExecutionStorageManager ExecutionStorageManager { get; set; }

        internal ConnectorSpacesCache ConnectorSpacesCache { get; set; }

        internal MappingStoragesCache MappingStoragesCache { get; set; }

        internal ConnectedConnectorsCache ConnectedConnectorsCache { get; set; }

        public long RunId
        {
            get { return WorkflowSyncHistoryRun.RunId; }
        }

        public DateTime StartTime
        {
            get { return WorkflowSyncHistoryRun.StartTime; }
        }

        public Guid ServiceId
        {
            get { return WorkflowSyncHistoryRun.ServiceId; }
        }

        public string ServiceName
        {
            get { return WorkflowSyncHistoryRun.ServiceName; }
        }

        public bool IsScheduled
        {
            get { return WorkflowSyncHistoryRun.IsScheduled; }
        }

        public bool IsQuickRun
        {
            get { return WorkflowSyncHistoryRun.IsQuickRun; }
        }

        public Workflow WorkflowConfig
        {
            get { return this.workflow; }
        }

        public IEnumerable<IWorkflowStepRunContext> StepRunContextsToExecute
        {
            get { return GetStepRunContextsToExecute(); }
        }

        public abstract ExecutionMode Mode { get; }

        protected abstract IWorkflowSyncHistoryRun WorkflowSyncHistoryRun { get; }

        protected abstract IEnumerable<IWorkflowStepRunContext> GetStepRunContextsToExecute();
    }

    /// <summary>
    /// Shared base of the step run contexts: the step facts come from the step's history run, the
    /// connectors, connector spaces and mapping storage from the workflow run's caches.
    /// </summary>
    internal abstract class WorkflowStepRunContextBase : DynamicRunContext, IWorkflowStepRunContext
    {
        protected readonly IWorkflowStepSyncHistoryRun stepRun;
        protected readonly WorkflowRunContextBase workflowRunContext;

        protected WorkflowStepRunContextBase(IWorkflowStepSyncHistoryRun stepRun, WorkflowRunContextBase workflowRunContext)
        {
            this.stepRun = stepRun;
            this.workflowRunContext = workflowRunContext;
        }

        public long WorkflowRunId
        {
            get { return this.stepRun.WorkflowRunId; }
        }

        public long StepRunId
        {
            get { return this.stepRun.StepRunId; }
        }

        public DateTime StartTime
        {
            get { return this.stepRun.StartTime; }
        }

        public ExecutionMode Mode
        {
            get { return this.workflowRunContext.Mode; }
        }

        public Guid ServiceId
        {
            get { return this.stepRun.ServiceId; }
        }

        public string ServiceName
        {
            get { return this.stepRun.ServiceName; }
        }

        public WorkflowStep StepConfig
        {
            get { return this.stepRun.StepConfig; }
        }

        public string SourceConnectionName
        {
            get { return this.stepRun.SourceConnectionName; }
        }

        public string TargetConnectionName
        {
            get { return this.stepRun.TargetConnectionName; }
        }

        public QcCounterCollection InitialCounters
        {
            get { return this.stepRun.Counters; }
        }

        public abstract IWorkflowStepExecutionStorage ExecutionStorage { get; }

        public IQcConnectorConnection SourceConnector
        {
            get
            {
                IWorkflowStepRunConfiguration config = ExecutionStorage.RunConfiguration;
                return this.workflowRunContext.ConnectedConnectorsCache.GetConnector(config.SourceConnection, config.SourceConnectorConfig);
            }
        }

        public IQcConnectorConnection TargetConnector
        {
            get
            {
                IWorkflowStepRunConfiguration config = ExecutionStorage.RunConfiguration;
                return this.workflowRunContext.ConnectedConnectorsCache.GetConnector(config.TargetConnection, config.TargetConnectorConfig);
            }
        }

        public IConnectorSpace SourceConnectorSpace
        {
            get { return this.workflowRunContext.ConnectorSpacesCache.GetConnectorSpace(StepConfig.SourceConnectionId); }
        }

        public IConnectorSpace TargetConnectorSpace
        {
            get { return this.workflowRunContext.ConnectorSpacesCache.GetConnectorSpace(StepConfig.TargetConnectionId); }
        }

        public IMappingStorage MappingStorage
        {
            get { return this.workflowRunContext.MappingStoragesCache.GetMappingStorage(ExecutionStorage.RunConfiguration.ConnectionsPairConfiguration); }
        }

        /// <summary>
        /// One shared sub-storage per shared mapping setting of the type pair, in the same order.
        /// </summary>
        public ISharedMappingSubStorage[] GetSharedMappingSubStorages(LinkedObjectTypesPair linkedObjectTypesPair)
        {
            IMappingStorage mappingStorage = MappingStorage;
            return linkedObjectTypesPair.SharedMappingSettingsCollection
                                        .Select(settings => mappingStorage.GetSharedMappingSubStorage(settings))
                                        .ToArray();
        }
    }

    /// <summary>
    /// Step of a new run: its execution storage is created with the step's run configuration,
    /// built from the workflow run's caches.
    /// </summary>
    internal class WorkflowStepRunContextForNewRun : WorkflowStepRunContextBase
    {
        private IWorkflowStepExecutionStorage executionStorage;

        public WorkflowStepRunContextForNewRun(IWorkflowStepSyncHistoryRun stepRun, WorkflowRunContextForNewRun workflowRunContext)
            : base(stepRun, workflowRunContext)
        {
        }

        public override IWorkflowStepExecutionStorage ExecutionStorage
        {
            get
            {
                if (this.executionStorage == null)
                {
                    lock (this)
                    {
                        if (this.executionStorage == null)
                        {
                            this.executionStorage = this.workflowRunContext.ExecutionStorageManager.CreateNewWorkflowStepExecutionStorage(
                                WorkflowRunId, StepRunId, CreateRunConfiguration());
                        }
                    }
                }
                return this.executionStorage;
            }
        }

        private IWorkflowStepRunConfiguration CreateRunConfiguration()
        {
            var runContext = (WorkflowRunContextForNewRun)this.workflowRunContext;
            WorkflowStep step = StepConfig;
            var config = new WorkflowStepRunConfigurationImpl
            {
                StepConfig = step,
                ConnectionsPairConfiguration = runContext.ConnectionPairsCache.GetConnectionsPair(step.LinkedConnectionsPairId),
                SourceConnection = runContext.ConnectionsCache.GetConnection(step.SourceConnectionId),
                TargetConnection = runContext.ConnectionsCache.GetConnection(step.TargetConnectionId)
            };
            config.SourceConnectorConfig = runContext.ConnectorConfigsCache.GetConnectorConfig(config.SourceConnection);
            config.TargetConnectorConfig = runContext.ConnectorConfigsCache.GetConnectorConfig(config.TargetConnection);

            // the step's object types and those its rules reach (parents, referenced objects)
            foreach (string type in UsedObjectTypesCalculator.GetUsedSourceObjectTypes(step))
            {
                UsedAttributes sourceUsed = runContext.UsedAttributesCache.GetUsedAttributes(type, config.SourceConnection, config.SourceConnectorConfig);
                config.SourceUsedAttributes[type] = sourceUsed.UsedAttributesSchema;
                config.SourceAttributesForImport[type] = sourceUsed.AttributesForImport;
            }
            foreach (string type in UsedObjectTypesCalculator.GetUsedTargetObjectTypes(step))
            {
                UsedAttributes targetUsed = runContext.UsedAttributesCache.GetUsedAttributes(type, config.TargetConnection, config.TargetConnectorConfig);
                config.TargetUsedAttributes[type] = targetUsed.UsedAttributesSchema;
                config.TargetAttributesForImport[type] = targetUsed.AttributesForImport;
            }

            return config;
        }
    }

    /// <summary>
    /// Step of an earlier run being committed: its execution storage already exists.
    /// </summary>
    internal class WorkflowStepRunContextForApply : WorkflowStepRunContextBase
    {
        public WorkflowStepRunContextForApply(IWorkflowStepSyncHistoryRun stepRun, WorkflowRunContextForApply workflowRunContext)
            : base(stepRun, workflowRunContext)
        {
        }

        public override IWorkflowStepExecutionStorage ExecutionStorage
        {
            get { return this.workflowRunContext.ExecutionStorageManager.GetWorkflowStepExecutionStorage(WorkflowRunId, StepRunId); }
        }
    }
}
