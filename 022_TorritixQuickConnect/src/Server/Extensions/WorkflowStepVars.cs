/*
 * Gathers what belongs to one workflow step into a value container, each item under its own named
 * description: the source and target connections, the run summary, the step summary and the step
 * details provider. The constructor stores only the arguments that are not null, and wraps each
 * connection context in an ExtensionQcConnection first. Read-only properties then fetch each value
 * back by its description.
 */
using Torritix.QuickConnect.Server.Calculators;
using Torritix.QuickConnect.ServiceModel;

namespace Torritix.QuickConnect.Server.Extensions
{
    class WorkflowStepVars
    {
        public WorkflowStepVars(ConnectionContext sourceConnectionContext, ConnectionContext targetConnectionContext, QcWorkflowRunSummary workflowRunSummary, QcWorkflowStepRunSummary workflowStepRunSummary, QcWorkflowStepRunDetailsProvider workflowStepRunDetailsProvider)
        {
            // A null context is skipped rather than wrapped, so no connection value is stored for
            // that side.
            if (sourceConnectionContext != null) values.SetValue(sourceConnection, new ExtensionQcConnection(sourceConnectionContext));
            if (targetConnectionContext != null) values.SetValue(targetConnection, new ExtensionQcConnection(targetConnectionContext));
            // "this." picks the description field as the key, because the parameter has the same
            // name as the field.
            if (workflowRunSummary != null) values.SetValue(this.workflowRunSummary, workflowRunSummary);
            if (workflowStepRunSummary != null) values.SetValue(this.workflowStepRunSummary, workflowStepRunSummary);
            if (workflowStepRunDetailsProvider != null) values.SetValue(this.workflowStepRunDetailsProvider, workflowStepRunDetailsProvider);
        }

        ExtensionVarDescription<QcConnection> sourceConnection = ExtensionVarDescription<QcConnection>.Create("srcConnection", null);
        /// <summary>
        /// The target connection is registered under "dsConnection", not "targetConnection", so
        /// that is the name that identifies it.
        /// </summary>
        ExtensionVarDescription<QcConnection> targetConnection = ExtensionVarDescription<QcConnection>.Create("dsConnection", null);
        ExtensionVarDescription<QcWorkflowRunSummary> workflowRunSummary = ExtensionVarDescription<QcWorkflowRunSummary>.Create("workflowRunSummary", null);
        ExtensionVarDescription<QcWorkflowStepRunSummary> workflowStepRunSummary = ExtensionVarDescription<QcWorkflowStepRunSummary>.Create("workflowStepRunSummary", null);
        ExtensionVarDescription<QcWorkflowStepRunDetailsProvider> workflowStepRunDetailsProvider = ExtensionVarDescription<QcWorkflowStepRunDetailsProvider>.Create("workflowStepRunDetailsProvider", null);
        ExtensionVarValueContainer values = new ExtensionVarValueContainer();

        /// <summary>
        /// Returns the wrapper stored in the constructor; reading this property builds no new
        /// ExtensionQcConnection.
        /// </summary>
        public QcConnection SourceConnectionCache { get { return values.GetValue(sourceConnection); } }
        
        public QcConnection TargetConnectionCache { get { return values.GetValue(targetConnection); } }
        public QcWorkflowRunSummary WorkflowRunSummary { get { return values.GetValue(this.workflowRunSummary); } }
        public QcWorkflowStepRunSummary WorkflowStepRunSummary { get { return values.GetValue(this.workflowStepRunSummary); } }
        public QcWorkflowStepRunDetailsProvider WorkflowStepRunDetailsProvider { get { return values.GetValue(this.workflowStepRunDetailsProvider); } }
    }
}
