namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Provides access to Quick Connect vars for the currently running operation.
    /// </summary>
    public interface IQcWorkflowVars
    {
        /// <summary>
        /// The run summary of the currently executed workflow.
        /// </summary>
        QcWorkflowRunSummary WorkflowRunSummary { get; }

        /// <summary>
        /// The run summary of the currently executed workflow step.
        /// </summary>
        QcWorkflowStepRunSummary WorkflowStepRunSummary { get; }

        /// <summary>
        /// The workflow step run details provider.
        /// </summary>
        QcWorkflowStepRunDetailsProvider WorkflowStepRunDetailsProvider { get; }
    }
}
