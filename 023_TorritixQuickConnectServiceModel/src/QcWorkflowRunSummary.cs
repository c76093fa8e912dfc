/*
 * Gives one read-only view of a workflow run, whether it comes from a live notification
 * (QcWorkflowNotificationRunSummary over WorkflowStatus) or from run history
 * (QcWorkflowSyncHistoryRunSummary over IWorkflowSyncHistoryRun). Both keep the wrapped object and
 * forward each getter to it on every read. They convert the internal status through the
 * ConvertRunStatus extension and return no EndTime until the run is finished. ConvertationUtils
 * holds that conversion, which the mapping and step summaries use too.
 */
using System;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Declares what callers can read about a workflow run; unlike the mapping and step summaries,
    /// it carries no counters.
    /// </summary>
    public abstract class QcWorkflowRunSummary
    {
        protected QcWorkflowRunSummary()
        {
        }

        public abstract long RunId { get; }

        public abstract Guid WorkflowId { get; }
        public abstract string ErrorMessage { get; }
        public abstract bool IsScheduled { get; }
        public abstract string WorkflowName { get; }
        public abstract Guid ServiceId { get; }
        public abstract string ServiceName { get; }
        public abstract QcRunStatus Status { get; }
        public abstract DateTime? StartTime { get; }
        public abstract DateTime? EndTime { get; }
        public abstract bool IsFinished { get; }
    }

    /// <summary>
    /// Created by QcWorkflowEventArgs from the notification's WorkflowStatus and its time.
    /// </summary>
    class QcWorkflowNotificationRunSummary : QcWorkflowRunSummary
    {
        WorkflowStatus WorkflowStatus { get; set; }
        DateTime DateTime { get; set; }

        internal QcWorkflowNotificationRunSummary(WorkflowStatus workflowStatus, DateTime dateTime)
        {
            WorkflowStatus = workflowStatus;
            DateTime = dateTime;
        }

        public override long RunId
        {
            get
            {
                return WorkflowStatus.RunId;
            }
        }

        public override Guid WorkflowId
        {
            get
            {
                return WorkflowStatus.WorkflowId;
            }
        }

        public override string ErrorMessage
        {
            get
            {
                return WorkflowStatus.ErrorMessage;
            }
        }

        public override bool IsScheduled
        {
            get
            {
                return WorkflowStatus.IsScheduled;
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

        /// <summary>
        /// Throws ArgumentException for any RunStatus outside the three that ConvertRunStatus
        /// handles.
        /// </summary>
        public override QcRunStatus Status
        {
            get
            {
                return WorkflowStatus.Status.ConvertRunStatus();
            }
        }

        public override DateTime? StartTime
        {
            get
            {
                return WorkflowStatus.StartTime;
            }
        }

        public override DateTime? EndTime
        {
            get
            {
                // An unfinished run reports null even when WorkflowStatus.EndTime has a value.
                if (!IsFinished)
                {
                    return null;
                }

                return WorkflowStatus.EndTime;
            }
        }

        public override bool IsFinished
        {
            get
            {
                return WorkflowStatus.IsFinished;
            }
        }
    }

    /// <summary>
    /// History-backed variant: every member reads the stored run record when called.
    /// </summary>
    class QcWorkflowSyncHistoryRunSummary : QcWorkflowRunSummary
    {
        IWorkflowSyncHistoryRun WorkflowSyncHistoryRun { get; set; }

        public override long RunId
        {
            get
            {
                return WorkflowSyncHistoryRun.RunId;
            }
        }

        public override Guid WorkflowId
        {
            get
            {
                return WorkflowSyncHistoryRun.WorkflowId;
            }
        }

        public override string ErrorMessage
        {
            get
            {
                return WorkflowSyncHistoryRun.ErrorMessage;
            }
        }

        public override bool IsScheduled
        {
            get
            {
                return WorkflowSyncHistoryRun.IsScheduled;
            }
        }

        public override string WorkflowName
        {
            get
            {
                // Taken from the history record's RunName, while the notification variant reads
                // WorkflowName.
                return WorkflowSyncHistoryRun.RunName;
            }
        }

        public override Guid ServiceId
        {
            get
            {
                return WorkflowSyncHistoryRun.ServiceId;
            }
        }

        public override string ServiceName
        {
            get
            {
                return WorkflowSyncHistoryRun.ServiceName;
            }
        }

        public override QcRunStatus Status
        {
            get
            {
                return WorkflowSyncHistoryRun.Status.ConvertRunStatus();
            }
        }

        public override DateTime? StartTime
        {
            get
            {
                return WorkflowSyncHistoryRun.StartTime;
            }
        }

        public override DateTime? EndTime
        {
            get
            {
                if (!IsFinished)
                {
                    return null;
                }

                return WorkflowSyncHistoryRun.EndTime;
            }
        }

        public override bool IsFinished
        {
            get { return WorkflowSyncHistoryRun.IsFinished; }
        }

        /// <summary>
        /// A null run is not rejected here; the first getter call then throws
        /// NullReferenceException.
        /// </summary>
        internal QcWorkflowSyncHistoryRunSummary(IWorkflowSyncHistoryRun workflowSyncHistoryRun)
        {
            WorkflowSyncHistoryRun = workflowSyncHistoryRun;
        }
    }

    /// <summary>
    /// Holds the extension that every run summary in the mapping, workflow and step files uses to
    /// map the internal RunStatus to the public QcRunStatus.
    /// </summary>
    static class ConvertationUtils
    {
        public static QcRunStatus ConvertRunStatus(this RunStatus runStatus)
        {
            switch (runStatus)
            {
                case RunStatus.Failed:
                    {
                        return QcRunStatus.Failed;
                    }
                case RunStatus.PartialSuccess:
                    {
                        return QcRunStatus.PartialSuccess;
                    }
                case RunStatus.Success:
                    {
                        return QcRunStatus.Success;
                    }
                // Values other than Failed, PartialSuccess and Success are not mapped; the
                // exception propagates out of whichever Status getter asked.
                default:
                    throw new ArgumentException("'runStatus' value is not found!");
            }
        }
    }
}
