/*
 * Turns one internal workflow status notification into public event data. WorkflowId and
 * ExecutionTime read straight through, and ExecutionStatus folds the run stage and mode into three
 * public states. The three summary properties build notification-backed summaries on first read
 * and cache them. All of them are built over the same WorkflowStatus, so the workflow summary and
 * every step summary agree on run id, workflow and service.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    public class QcWorkflowEventArgs : EventArgs
    {

        /// <summary>
        /// Required: the constructor rejects null, so every getter can dereference it.
        /// </summary>
        private readonly WorkflowStatusEventArgs workflowStatusEventArgs;
        private QcWorkflowRunSummary qcWorkflowRunSummary;
        private QcWorkflowStepRunSummary qcWorkflowStepRunSummary;
        private QcWorkflowStepRunSummaryCollection stepStatuses;

        internal QcWorkflowEventArgs(WorkflowStatusEventArgs workflowStatusEventArgs)
        {
            if (workflowStatusEventArgs == null)
            {
                throw new ArgumentNullException("workflowStatusEventArgs");
            }

            this.workflowStatusEventArgs = workflowStatusEventArgs;
        }

        public Guid WorkflowId
        {
            get
            {
                return workflowStatusEventArgs.WorkflowId;
            }
        }

        public DateTime ExecutionTime
        {
            get
            {
                return workflowStatusEventArgs.Time;
            }
        }

        public QcExecutionStatus ExecutionStatus
        {
            get
            {
                ExecutionStage stage = workflowStatusEventArgs.Status.Stage;
                ExecutionMode mode = workflowStatusEventArgs.Status.Mode;

                // Checked before the switch, so a finished test-mode run reports
                // ReadyToCommitChanges instead of Finished. A Stopped or Failed run in test mode
                // still falls through to Finished.
                if (stage == ExecutionStage.Finished && mode == ExecutionMode.TestMode)
                {
                    return QcExecutionStatus.ReadyToCommitChanges;
                }
                switch (stage)
                {
                    case ExecutionStage.Stopped:
                    case ExecutionStage.Finished:
                    case ExecutionStage.Failed:
                        {
                            return QcExecutionStatus.Finished;
                        }
                    case ExecutionStage.Started:
                    case ExecutionStage.Initialized:
                    case ExecutionStage.InProgress:
                    // Started, Initialized, InProgress and any stage not listed all report
                    // InProgress.
                    default:
                        {
                            return QcExecutionStatus.InProgress;
                        }
                }
            }
        }

        public QcWorkflowRunSummary QCWorkflowRunSummary
        {
            get
            {
                if (qcWorkflowRunSummary == null)
                {
                    // Built once and reused; ExecutionTime is passed in, so the summary carries
                    // the time of this notification.
                    qcWorkflowRunSummary = new QcWorkflowNotificationRunSummary(workflowStatusEventArgs.Status, ExecutionTime);
                }
                return qcWorkflowRunSummary;
            }
        }

        public QcWorkflowStepRunSummary QCWorkflowStepRunSummary
        {
            get
            {
                // Returns null when the status has no current step; the check is repeated on each
                // read, so nothing is cached in that case.
                if (qcWorkflowStepRunSummary == null && workflowStatusEventArgs.Status.CurrentStepStatus != null)
                {
                    qcWorkflowStepRunSummary = new QcWorkflowNotificationStepRunSummary(workflowStatusEventArgs.Status.CurrentStepStatus,
                        workflowStatusEventArgs.Status);
                }
                return qcWorkflowStepRunSummary;
            }
        }

        public IEnumerable<QcWorkflowStepRunSummary> QCWorkflowStepRunSummaries
        {
            get
            {
                WorkflowStatus status = workflowStatusEventArgs.Status;
                // A null StepStatuses yields null, not an empty sequence. Otherwise each step
                // status is wrapped with the shared workflow status and the result is cached; for
                // example, three step statuses give the same three summaries on every later read.
                if (stepStatuses == null && status.StepStatuses != null)
                {
                    // Filled in a local and assigned only when complete, so if a step summary
                    // constructor throws for a null entry, the cache stays empty.
                    QcWorkflowStepRunSummaryCollection statuses = new QcWorkflowStepRunSummaryCollection();

                    foreach (WorkflowStepStatus stepStatus in workflowStatusEventArgs.Status.StepStatuses)
                    {
                        statuses.Add(new QcWorkflowNotificationStepRunSummary(stepStatus, status));
                    }

                    stepStatuses = statuses;
                }
                return stepStatuses;
            }
        }

    }
}
