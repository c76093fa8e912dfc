/*
 * Controls workflow runs and mapping runs. Each start method returns a long run id, which the stop
 * and commit calls later take. Progress and produced operations are published through events,
 * split between workflow runs and mapping runs. The commitChanges flag on the start methods is
 * separate from CommitWorkflowRun and CommitMappingRun, which act on a run by its id.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using Torritix.QuickConnect.Server.Execution.WorkflowExecution;
using Torritix.QuickConnect.Server.Execution.MappingExecution;

namespace Torritix.QuickConnect.Server.Execution
{
    interface IExecutionManager
    {
        event EventHandler<WorkflowExecutionProgressEventArgs> WorkflowsExecutionProgress;

        event EventHandler<WorkflowOperationEventArgs> WorkflowsOperations;

        event EventHandler<WorkflowMappingOperationEventArgs> WorkflowsMappingOperations;

        event EventHandler<MappingExecutionProgressEventArgs> MappingsExecutionProgress;

        event EventHandler<MappingMappingOperationEventArgs> MappingsMappingOperations;

        long StartWorkflow(Guid workflowId, IList<Guid> stepsFilter, bool commitChanges);

        long StartWorkflowQuick(Guid workflowId, IList<Guid> stepsFilter, bool commitChanges);

        /// <summary>
        /// Schedule-triggered starts take only the id, with no step filter or commit flag.
        /// </summary>
        long StartWorkflowBySchedule(Guid workflowId);

        void StopWorkflowRun(long runId);

        void CommitWorkflowRun(long runId);

        long StartMapping(Guid connectionsPairId, Guid typesPairId, bool commitChanges);

        long StartQuickMapping(Guid connectionsPairId, Guid typesPairId, bool commitChanges);

        long StartUnmapping(Guid connectionsPairId, Guid typesPairId);

        long StartMappingBySchedule(Guid connectionsPairId, Guid typesPairId);

        void StopMappingRun(long runId);

        void CommitMappingRun(long runId);

        /// <summary>
        /// Returns wait handles, so the caller chooses whether and how long to wait on them.
        /// </summary>
        WaitHandle[] StopAllRuns();
    }
}
