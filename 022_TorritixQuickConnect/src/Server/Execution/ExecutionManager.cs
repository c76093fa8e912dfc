using System;
using System.Collections.Generic;
using System.Threading;

using Torritix.QuickConnect.ConfigurationManagers;
using Torritix.QuickConnect.ConnectorSpace;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.MappingStorage;
using Torritix.QuickConnect.Server.Execution.MappingExecution;
using Torritix.QuickConnect.Server.Execution.WorkflowExecution;
using Torritix.QuickConnect.SyncHistory;

namespace Torritix.QuickConnect.Server.Execution
{
    /// <summary>
    /// Starts, stops and commits workflow and mapping runs: the run context factory builds each
    /// run's context, and the two controllers run them on their own threads and pass on their
    /// events.
    /// </summary>
    internal class ExecutionManager : IExecutionManager
    {
        private readonly RunContextFactory runContextFactory;
        private readonly WorkflowExecutionController workflowExecutionController = new WorkflowExecutionController();
        private readonly MappingExecutionController mappingExecutionController = new MappingExecutionController();

        public ExecutionManager(ISyncHistoryManager syncHistoryManager,
            IWorkflowConfigManager workflowConfigManager,
            ILinkedConnectionsPairConfigManager connectionPairsConfigManager,
            IConnectionConfigManager connectionConfigManager,
            IExecutionStorageManager executionStorageManager,
            IConnectorSpaceManager connectorSpaceManager,
            IMappingStorageManager mappingStorageManager,
            IConnectorConnectionProvider connectorConnectionProvider)
        {
            this.runContextFactory = new RunContextFactory(syncHistoryManager, workflowConfigManager, connectionPairsConfigManager,
                connectionConfigManager, executionStorageManager, connectorSpaceManager, mappingStorageManager, connectorConnectionProvider);
        }

        public event EventHandler<WorkflowExecutionProgressEventArgs> WorkflowsExecutionProgress
        {
            add { this.workflowExecutionController.WorkflowsExecutionProgress += value; }
            remove { this.workflowExecutionController.WorkflowsExecutionProgress -= value; }
        }

        public event EventHandler<WorkflowOperationEventArgs> WorkflowsOperations
        {
            add { this.workflowExecutionController.WorkflowsOperations += value; }
            remove { this.workflowExecutionController.WorkflowsOperations -= value; }
        }

        public event EventHandler<WorkflowMappingOperationEventArgs> WorkflowsMappingOperations
        {
            add { this.workflowExecutionController.WorkflowsMappingOperations += value; }
            remove { this.workflowExecutionController.WorkflowsMappingOperations -= value; }
        }

        public event EventHandler<MappingExecutionProgressEventArgs> MappingsExecutionProgress
        {
            add { this.mappingExecutionController.MappingsExecutionProgress += value; }
            remove { this.mappingExecutionController.MappingsExecutionProgress -= value; }
        }

        public event EventHandler<MappingMappingOperationEventArgs> MappingsMappingOperations
        {
            add { this.mappingExecutionController.MappingsMappingOperations += value; }
            remove { this.mappingExecutionController.MappingsMappingOperations -= value; }
        }

        public long StartWorkflow(Guid workflowId, IList<Guid> stepsFilter, bool commitChanges)
        {
            return StartWorkflowRun(this.runContextFactory.CreateWorkflowRunContextForNewClientRun(workflowId, stepsFilter, commitChanges));
        }

        public long StartWorkflowQuick(Guid workflowId, IList<Guid> stepsFilter, bool commitChanges)
        {
            return StartWorkflowRun(this.runContextFactory.CreateWorkflowRunContextForNewClientQuickRun(workflowId, stepsFilter, commitChanges));
        }

        public long StartWorkflowBySchedule(Guid workflowId)
        {
            return StartWorkflowRun(this.runContextFactory.CreateWorkflowRunContextForScheduledRun(workflowId));
        }

        public void StopWorkflowRun(long runId)
        {
            this.workflowExecutionController.StopRun(runId);
        }

        public void CommitWorkflowRun(long runId)
        {
            StartWorkflowRun(this.runContextFactory.CreateWorkflowRunContextForApply(runId));
        }

        public long StartMapping(Guid connectionsPairId, Guid typesPairId, bool commitChanges)
        {
            return StartMappingRun(this.runContextFactory.CreateMappingRunContextForNewClentRun(connectionsPairId, typesPairId, false, commitChanges));
        }

        public long StartQuickMapping(Guid connectionsPairId, Guid typesPairId, bool commitChanges)
        {
            return StartMappingRun(this.runContextFactory.CreateMappingQuickRunContextForNewClentRun(connectionsPairId, typesPairId, false, commitChanges));
        }

        /// <summary>
        /// An unmapping run first only calculates what it would unmap; CommitMappingRun applies it.
        /// </summary>
        public long StartUnmapping(Guid connectionsPairId, Guid typesPairId)
        {
            return StartMappingRun(this.runContextFactory.CreateMappingRunContextForNewClentRun(connectionsPairId, typesPairId, true, false));
        }

        public long StartMappingBySchedule(Guid connectionsPairId, Guid typesPairId)
        {
            return StartMappingRun(this.runContextFactory.CreateMappingRunContextForScheduledRun(connectionsPairId, typesPairId));
        }

        public void StopMappingRun(long runId)
        {
            this.mappingExecutionController.StopRun(runId);
        }

        public void CommitMappingRun(long runId)
        {
            StartMappingRun(this.runContextFactory.CreateMappingRunContextForApply(runId));
        }

        public WaitHandle[] StopAllRuns()
        {
            return new[] { this.workflowExecutionController.StopAllRuns(), this.mappingExecutionController.StopAllRuns() };
        }

        private long StartWorkflowRun(IWorkflowRunContext runContext)
        {
            this.workflowExecutionController.StartRun(runContext);
            return runContext.RunId;
        }

        private long StartMappingRun(IMappingRunContext runContext)
        {
            this.mappingExecutionController.StartRun(runContext);
            return runContext.RunId;
        }
    }
}
