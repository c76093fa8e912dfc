/*
 * Records the history of a whole workflow run: its run id, workflow id and name, whether it was
 * scheduled or a quick run, and a stored flag for error counters. Unlike the step and mapping
 * runs, it keeps no counter collection. Partial success therefore depends on HasErrorCounters
 * having been set when the record was filled.
 */
using System;
using System.Runtime.Serialization;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    [DataContract]
    public class WorkflowSyncHistoryRun : SyncHistoryRunBase, IWorkflowSyncHistoryRun
    {
        #region Members

        [DataMember]
        private long runId;
        [DataMember]
        private Guid workflowId;
        [DataMember]
        private string workflowName;
        [DataMember]
        private bool isScheduled;
        [DataMember]
        private bool isQuickRun;
        [DataMember]
        private bool hasErrorCounters;

        #endregion

		#region ISyncHistoryRun Members

		/// <summary>
		/// Returns the workflow name as stored, or null if it was never set.
		/// </summary>
		public override string RunName
        {
            get
            {
                return workflowName;
            }
        }

        public override SyncHistoryRunType RunType
        {
            get { return SyncHistoryRunType.WorkflowRun; }
        }

		/// <summary>
		/// Failed takes precedence over PartialSuccess, and an empty error message counts as none.
		/// </summary>
		public override RunStatus Status
		{
			get
			{
				if (!String.IsNullOrEmpty(ErrorMessage))
				{
					return RunStatus.Failed;
				}
				else if (hasErrorCounters)
				{
					return RunStatus.PartialSuccess;
				}

				return RunStatus.Success;
			}
		}

		#endregion

		#region IWorkflowSyncHistoryRun Members

		public long RunId { get { return runId; } set { runId = value; } }

		public Guid WorkflowId { get { return workflowId; } set { workflowId = value; } }

		public bool IsScheduled { get { return isScheduled; } set { isScheduled = value; } }

		public bool IsQuickRun { get { return isQuickRun; } set { isQuickRun = value; } }

		public string WorkflowName { get { return workflowName; } set { workflowName = value; } }

		public bool HasErrorCounters { get { return hasErrorCounters; } set { hasErrorCounters = value; } }

		#endregion
	}
}
