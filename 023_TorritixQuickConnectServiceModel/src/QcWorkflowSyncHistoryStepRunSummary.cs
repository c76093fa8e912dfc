/*
 * Adapts an IWorkflowStepSyncHistoryRun to the QcWorkflowStepRunSummary shape. Each override reads
 * straight through to the wrapped run or its StepConfig on every access, so changes in the wrapped
 * object show up at once. The counters object is the exception: it is built once in the
 * constructor. Status is translated through ConvertationUtils.ConvertRunStatus, and EndTime stays
 * hidden until the run reports itself finished.
 */
using System;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    internal class QcWorkflowSyncHistoryStepRunSummary : QcWorkflowStepRunSummary
    {
        /// <summary>
        /// Set once in the constructor after a null check, so it is never null afterwards.
        /// </summary>
        private IWorkflowStepSyncHistoryRun WorkflowStepSyncHistoryRun { get; set; }
        public override long StepRunId
        {
            get { return WorkflowStepSyncHistoryRun.StepRunId; }
        }

        public override string SourceConnectionName
        {
            get { return WorkflowStepSyncHistoryRun.SourceConnectionName; }
        }

        public override string TargetConnectionName
        {
            get { return WorkflowStepSyncHistoryRun.TargetConnectionName; }
        }

        public override Guid TargetConnectionId
        {
            // Reads through StepConfig, which is not checked for null here; the same holds for the
            // other StepConfig-based members.
            get { return WorkflowStepSyncHistoryRun.StepConfig.TargetConnectionId; }
        }

        public override Guid SourceConnectionId
        {
            get { return WorkflowStepSyncHistoryRun.StepConfig.SourceConnectionId; }
        }

        public override string ErrorMessage
        {
            get
            {
                return WorkflowStepSyncHistoryRun.ErrorMessage;
            }
        }

        /// <summary>
        /// Private because it is only needed to build the counters in the constructor.
        /// </summary>
        private SyncSettingsType StepType
        {
            get { return WorkflowStepSyncHistoryRun.StepConfig.StepSyncSettings.Type; }
        }

        public override Guid StepId
        {
            get { return WorkflowStepSyncHistoryRun.StepConfig.Id; }
        }

        public override string StepName
        {
            get { return WorkflowStepSyncHistoryRun.StepConfig.Name; }
        }

        public override long WorkflowRunId
        {
            get { return WorkflowStepSyncHistoryRun.WorkflowRunId; }
        }

        public override string WorkflowName
        {
            get { return WorkflowStepSyncHistoryRun.WorkflowName; }
        }

        public override Guid ServiceId
        {
            get { return WorkflowStepSyncHistoryRun.ServiceId; }
        }

        public override string ServiceName
        {
            get { return WorkflowStepSyncHistoryRun.ServiceName; }
        }

        public override QcRunStatus Status
        {
            get
            {
                // Converted on every read rather than stored, so it follows the wrapped run's
                // current status.
                return ConvertationUtils.ConvertRunStatus(WorkflowStepSyncHistoryRun.Status);
            }
        }

        public override DateTime? StartTime
        {
            get { return WorkflowStepSyncHistoryRun.StartTime; }
        }

        public override DateTime? EndTime
        {
            get
            {
                // An unfinished run yields null even if the record already holds an end time, so a
                // non-null EndTime always means IsFinished is true.
                if (!IsFinished)
                {
                    return null;
                }

                return WorkflowStepSyncHistoryRun.EndTime;
            }
        }

        public override bool IsFinished
        {
            get { return WorkflowStepSyncHistoryRun.IsFinished; }
        }

        internal QcWorkflowSyncHistoryStepRunSummary(IWorkflowStepSyncHistoryRun workflowStepSyncHistoryRun)
        {
            if (workflowStepSyncHistoryRun == null)
            {
                throw new ArgumentNullException("workflowStepSyncHistoryRun");
            }

            WorkflowStepSyncHistoryRun = workflowStepSyncHistoryRun;
            // Must follow the assignment above, because SourceConnectionId, TargetConnectionId and
            // StepType all read through WorkflowStepSyncHistoryRun and would throw if it were
            // still null. The ids and step type are captured once here, unlike the live
            // properties.
            WorkflowStepRunCounters = new QcWorkflowStepRunCounters(workflowStepSyncHistoryRun.Counters, SourceConnectionId, TargetConnectionId, StepType);
        }
    }
}
