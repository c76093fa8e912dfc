/*
 * Records the history of one workflow step run, adding to the shared run fields the workflow and
 * step run ids, the step definition, both connection names and the step's counters. The display
 * name is taken from the step definition, so StepConfig must be set before RunName is read. Status
 * is derived from the base error message and the counters.
 */
using System;
using System.Runtime.Serialization;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    [DataContract]
    public class WorkflowStepSyncHistoryRun : SyncHistoryRunBase, IWorkflowStepSyncHistoryRun
    {
        #region Members

        [DataMember]
        private long workflowRunId;
        [DataMember]
        private long stepRunId;
        [DataMember]
        private string workflowName;
        [DataMember]
        private WorkflowStep stepConfig;
        [DataMember]
        private string sourceConnectionName;
        [DataMember]
        private string targetConnectionName;
        /// <summary>
        /// Created once and exposed read-only through Counters; callers add to it rather than
        /// replace it.
        /// </summary>
        [DataMember]
        private readonly QcCounterCollection counters = new QcCounterCollection();

        #endregion

		#region ISyncHistoryRun Members

		/// <summary>
		/// Throws NullReferenceException if stepConfig is null, for example on a record whose step
		/// was never assigned.
		/// </summary>
		public override string RunName
        {
            get
            {
                return stepConfig.DisplayName;
            }
        }

        public override SyncHistoryRunType RunType
        {
            get { return SyncHistoryRunType.WorkflowStepRun; }
        }

		/// <summary>
		/// An error message outranks error counters: with both present the run reads Failed, and
		/// error counters alone give PartialSuccess.
		/// </summary>
		public override RunStatus Status
		{
			get
			{
				if (!String.IsNullOrEmpty(ErrorMessage))
				{
					return RunStatus.Failed;
				}
				else if (QcCounterCollectionUtils.HasErrorCounters(counters))
				{
					return RunStatus.PartialSuccess;
				}

				return RunStatus.Success;
			}
		}

		#endregion

		#region IWorkflowStepSyncHistoryRun Members

		public long WorkflowRunId { get { return workflowRunId; } set { workflowRunId = value; } }

		public long StepRunId { get { return stepRunId; } set { stepRunId = value; } }

		public string WorkflowName { get { return workflowName; } set { workflowName = value; } }

		public WorkflowStep StepConfig { get { return stepConfig; } set { stepConfig = value; } }

		public string SourceConnectionName { get { return sourceConnectionName; } set { sourceConnectionName = value; } }

		public string TargetConnectionName { get { return targetConnectionName; } set { targetConnectionName = value; } }

		public QcCounterCollection Counters
        {
            get { return counters; }
        }

		#endregion
	}
}
