/*
 * Describes one step of a workflow run. The notification-based subclass combines two inputs: step
 * data such as id, name, connections, status and times comes from a WorkflowStepStatus, while the
 * workflow run id, workflow name and service come from the enclosing WorkflowStatus. Both are read
 * on each call, and only WorkflowStepRunCounters is built once, in the constructor.
 */
using System;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Subclasses fill WorkflowStepRunCounters in their constructor, because the base class leaves
    /// it null.
    /// </summary>
    public abstract class QcWorkflowStepRunSummary
    {
        protected QcWorkflowStepRunSummary()
        {
        }

        public abstract long StepRunId { get; }
        public abstract string SourceConnectionName { get; }
        public abstract string TargetConnectionName { get; }

        public abstract Guid TargetConnectionId { get; }
        public abstract Guid SourceConnectionId { get; }

        public abstract string ErrorMessage { get; }
        public abstract Guid StepId { get; }
        public abstract string StepName { get; }
        public abstract long WorkflowRunId { get; }
        public abstract string WorkflowName { get; }
        public abstract Guid ServiceId { get; }
        public abstract string ServiceName { get; }
        public abstract QcRunStatus Status { get; }
        public abstract DateTime? StartTime { get; }
        public abstract DateTime? EndTime { get; }
        public abstract bool IsFinished { get; }

        public QcWorkflowStepRunCounters WorkflowStepRunCounters { get; protected set; }
    }

    /// <summary>
    /// Created by QcWorkflowEventArgs for the current step and for each entry of the status's step
    /// list, each paired with the same WorkflowStatus.
    /// </summary>
    class QcWorkflowNotificationStepRunSummary : QcWorkflowStepRunSummary
    {
        WorkflowStatus WorkflowStatus { get; set; }
        WorkflowStepStatus WorkflowStepStatus { get; set; }

        public override long StepRunId
        {
            get
            {
                return WorkflowStepStatus.StepRunId;
            }
        }

        public override string SourceConnectionName
        {
            get
            {
                return WorkflowStepStatus.SourceConnectionName;
            }
        }

        public override string TargetConnectionName
        {
            get
            {
                return WorkflowStepStatus.TargetConnectionName;
            }
        }

        public override Guid TargetConnectionId
        {
            get
            {
                return WorkflowStepStatus.TargetConnectionId;
            }
        }

        public override Guid SourceConnectionId
        {
            get
            {
                return WorkflowStepStatus.SourceConnectionId;
            }
        }

        public override string ErrorMessage
        {
            get
            {
                return WorkflowStepStatus.ErrorMessage;
            }
        }

        public override Guid StepId
        {
            get
            {
                return WorkflowStepStatus.StepId;
            }
        }

        public override string StepName
        {
            get
            {
                return WorkflowStepStatus.StepName;
            }
        }

        public override long WorkflowRunId
        {
            // Read from the workflow status, so it matches RunId of the workflow summary for the
            // same notification; StepRunId identifies the step run itself.
            get
            {
                return WorkflowStatus.RunId;
            }
        }

        public override string WorkflowName
        {
            get
            {
                return WorkflowStatus.WorkflowName;
            }
        }

        public override Guid ServiceId
        {
            get
            {
                return WorkflowStatus.ServiceId;
            }
        }

        public override string ServiceName
        {
            get
            {
                return WorkflowStatus.ServiceName;
            }
        }

        public override QcRunStatus Status
        {
            get
            {
                return WorkflowStepStatus.Status.ConvertRunStatus();
            }
        }

        public override DateTime? StartTime
        {
            get
            {
                return WorkflowStepStatus.StartTime;
            }
        }

        public override DateTime? EndTime
        {
            get
            {
                // Null until the step itself reports finished, whether or not the whole workflow
                // has finished.
                if (!IsFinished)
                {
                    return null;
                }

                return WorkflowStepStatus.EndTime;
            }
        }

        public override bool IsFinished
        {
            get
            {
                return WorkflowStepStatus.IsFinished;
            }
        }

        /// <summary>
        /// Rejects either null input, so every getter can dereference both without further checks.
        /// </summary>
        internal QcWorkflowNotificationStepRunSummary(WorkflowStepStatus workflowStepStatus, WorkflowStatus workflowStatus)
        {
            if (workflowStepStatus == null)
            {
                throw new ArgumentNullException("workflowStepStatus");
            }

            if (workflowStatus == null)
            {
                throw new ArgumentNullException("workflowStatus");
            }

            // Both properties must be set before the counters line, because SourceConnectionId and
            // TargetConnectionId read WorkflowStepStatus; in the other order that line would throw
            // NullReferenceException.
            WorkflowStatus = workflowStatus;
            WorkflowStepStatus = workflowStepStatus;

            // The counters receive the step's counters, its source and target connection ids, and
            // the step type.
            WorkflowStepRunCounters = new QcWorkflowStepRunCounters(workflowStepStatus.Counters, SourceConnectionId, TargetConnectionId, workflowStepStatus.StepType);
        }
    }
}
