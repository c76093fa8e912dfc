/*
 * Adapts sync-history status records to the ServiceModel summary types. One class wraps a single
 * workflow run's status; the other pairs that workflow status with one of its step statuses. The
 * property overrides read from the wrapped record on each access rather than copying values at
 * construction. Run status values pass through ConvertationUtils.ConvertRunStatus. In the step
 * summary, workflow-level properties come from the parent workflow status and step-level ones from
 * the step status.
 */
using System;
using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.ServerCommon;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using static Torritix.QuickConnect.ServiceModel.Converters1;

namespace Torritix.QuickConnect.Server.Extensions
{
    /// <summary>
    /// The only state is the wrapped status. A null argument is not checked, so it surfaces as
    /// NullReferenceException on the first property read.
    /// </summary>
    internal class ExtensionQcWorkflowRunSummary : QcWorkflowRunSummary
    {
        private readonly WorkflowStatus workflowStatus;

        public ExtensionQcWorkflowRunSummary( WorkflowStatus workflowStatus )
        {
            this.workflowStatus = workflowStatus;
        }

        public override long RunId
        {
            get { return this.workflowStatus.RunId; }
        }

        public override Guid WorkflowId
        {
            get { return this.workflowStatus.WorkflowId; }
        }

        public override string ErrorMessage
        {
            get { return this.workflowStatus.ErrorMessage; }
        }

        public override bool IsScheduled
        {
            get { return this.workflowStatus.IsScheduled; }
        }

        public override string WorkflowName
        {
            get { return this.workflowStatus.WorkflowName; }
        }

        public override Guid ServiceId
        {
            get { return this.workflowStatus.ServiceId; }
        }

        public override string ServiceName
        {
            get { return this.workflowStatus.ServiceName; }
        }

        public override QcRunStatus Status
        {
            // Status is the only property that is converted rather than passed through, and the
            // conversion runs again on every read.
            get { return ConvertationUtils.ConvertRunStatus( this.workflowStatus.Status ); }
        }

        public override DateTime? StartTime
        {
            get { return this.workflowStatus.StartTime; }
        }

        public override DateTime? EndTime
        {
            get { return this.workflowStatus.EndTime; }
        }

        public override bool IsFinished
        {
            get { return this.workflowStatus.IsFinished; }
        }
    }

    internal class ExtensionQcWorkflowStepRunSummary : QcWorkflowStepRunSummary
    {
        private readonly WorkflowStepStatus workflowStepStatus;
        private readonly WorkflowStatus workflowStatus;

        /// <summary>
        /// A null workflowStepStatus throws during construction because the counters are built from
        /// it immediately. A null workflowStatus only throws later, when a workflow-level property
        /// is read.
        /// </summary>
        public ExtensionQcWorkflowStepRunSummary( WorkflowStatus workflowStatus, WorkflowStepStatus workflowStepStatus )
        {
            this.workflowStepStatus = workflowStepStatus;
            this.workflowStatus = workflowStatus;
            // SourceConnectionId and TargetConnectionId are read through the overrides below,
            // which dereference workflowStepStatus. The field assignments above must therefore
            // stay before this line, or construction throws. Unlike the other properties, the
            // counters are built once here rather than on each access.
            base.WorkflowStepRunCounters = new QcWorkflowStepRunCounters( workflowStepStatus.Counters, this.SourceConnectionId, this.TargetConnectionId, workflowStepStatus.StepType );
        }

        public override long StepRunId
        {
            get { return this.workflowStepStatus.StepRunId; }
        }

        public override string SourceConnectionName
        {
            get { return this.workflowStepStatus.SourceConnectionName; }
        }

        public override string TargetConnectionName
        {
            get { return this.workflowStepStatus.TargetConnectionName; }
        }

        public override Guid TargetConnectionId
        {
            get { return this.workflowStepStatus.TargetConnectionId; }
        }

        public override Guid SourceConnectionId
        {
            get { return this.workflowStepStatus.SourceConnectionId; }
        }

        public override string ErrorMessage
        {
            get { return this.workflowStepStatus.ErrorMessage; }
        }

        public override Guid StepId
        {
            get { return this.workflowStepStatus.StepId; }
        }

        public override string StepName
        {
            get { return this.workflowStepStatus.StepName; }
        }

        /// <summary>
        /// This comes from the parent workflow's RunId, while StepRunId identifies this step run
        /// itself.
        /// </summary>
        public override long WorkflowRunId
        {
            get { return this.workflowStatus.RunId; }
        }

        public override string WorkflowName
        {
            get { return this.workflowStatus.WorkflowName; }
        }

        public override Guid ServiceId
        {
            get { return this.workflowStatus.ServiceId; }
        }

        public override string ServiceName
        {
            get { return this.workflowStatus.ServiceName; }
        }

        public override QcRunStatus Status
        {
            // This is the step's own status, not the workflow's, so a step can report a different
            // QcRunStatus than its parent run.
            get { return ConvertationUtils.ConvertRunStatus( this.workflowStepStatus.Status ); }
        }

        public override DateTime? StartTime
        {
            get { return this.workflowStepStatus.StartTime; }
        }

        public override DateTime? EndTime
        {
            get { return this.workflowStepStatus.EndTime; }
        }

        public override bool IsFinished
        {
            get { return this.workflowStepStatus.IsFinished; }
        }
    }
}
