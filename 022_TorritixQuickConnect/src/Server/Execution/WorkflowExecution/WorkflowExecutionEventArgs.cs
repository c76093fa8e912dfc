using System;
using Torritix.QuickConnect.Server.OperationAppliers;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server.Execution.WorkflowExecution
{
    /// <summary>
    /// Progress of one workflow run: its status (with the status of every step) at a time, the
    /// workflow and the configuration of the step now running, if any.
    /// </summary>
    internal class WorkflowExecutionProgressEventArgs : EventArgs
    {
        public WorkflowExecutionProgressEventArgs(DateTime time, WorkflowStatus status, Workflow workflowConfig, IWorkflowStepRunConfiguration currentStepRunConfiguration)
        {
            this.Time = time;
            this.Status = status;
            this.WorkflowConfig = workflowConfig;
            this.CurrentStepRunConfiguration = currentStepRunConfiguration;
        }

        public DateTime Time { get; private set; }

        public WorkflowStatus Status { get; private set; }

        public Workflow WorkflowConfig { get; private set; }

        public IWorkflowStepRunConfiguration CurrentStepRunConfiguration { get; private set; }
    }

    /// <summary>
    /// One operation result of a workflow step run, with the source of its details.
    /// </summary>
    internal class WorkflowOperationEventArgs : EventArgs
    {
        public WorkflowOperationEventArgs(long runId, long currentStepRunId, IWorkflowStepRunConfiguration currentStepRunConfiguration,
                                          IOperationResult currentOperationResult, IOperationDetailsProvider operationDetailsProvider)
        {
            this.RunId = runId;
            this.CurrentStepRunId = currentStepRunId;
            this.CurrentStepRunConfiguration = currentStepRunConfiguration;
            this.CurrentOperationResult = currentOperationResult;
            this.OperationDetailsProvider = operationDetailsProvider;
        }

        public long RunId { get; private set; }

        public long CurrentStepRunId { get; private set; }

        public IWorkflowStepRunConfiguration CurrentStepRunConfiguration { get; private set; }

        public IOperationResult CurrentOperationResult { get; private set; }

        public IOperationDetailsProvider OperationDetailsProvider { get; private set; }
    }

    /// <summary>
    /// One mapping operation result of a workflow step run.
    /// </summary>
    internal class WorkflowMappingOperationEventArgs : EventArgs
    {
        public WorkflowMappingOperationEventArgs(long runId, long currentStepRunId, IWorkflowStepRunConfiguration currentStepRunConfiguration,
                                                 IMappingOperationResult currentOperationResult)
        {
            this.RunId = runId;
            this.CurrentStepRunId = currentStepRunId;
            this.CurrentStepRunConfiguration = currentStepRunConfiguration;
            this.CurrentOperationResult = currentOperationResult;
        }

        public long RunId { get; private set; }

        public long CurrentStepRunId { get; private set; }

        public IWorkflowStepRunConfiguration CurrentStepRunConfiguration { get; private set; }

        public IMappingOperationResult CurrentOperationResult { get; private set; }
    }
}
