/*
 * Describes three kinds of sync history run as data-contract objects: a mapping run between two
 * connections and their object types, one workflow step run, and a whole workflow run. Each
 * overrides RunName, RunType and Status from SyncHistoryRunBase. Status uses the same order in all
 * three: a non-empty ErrorMessage gives Failed, otherwise error counters give PartialSuccess,
 * otherwise Success. The mapping and step runs derive the error state from their own counter
 * collection, while the workflow run keeps only a boolean that callers set through
 * HasErrorCounters. The mapping run answers per-connection questions by matching a Guid against
 * its two stored connection ids.
 */
using System;
using System.Configuration;
using System.Data.SqlTypes;
using System.Runtime.Serialization;
using System.Text;

using JalneBex.Common;
using JalneBex.Counters;

namespace JalneBex.SyncHistory
{
	#region SyncHistoryRun classes
	[DataContract]
	public class MappingSyncHistoryRun : SyncHistoryRunBase, IMappingSyncHistoryRun
	{
		#region Fields
		[DataMember]
		private long runId;
		[DataMember]
		private Guid connectionsPairId;
		[DataMember]
		private Guid typesPairId;
		[DataMember]
		private Guid connection1Id;
		[DataMember]
		private Guid connection2Id;
		[DataMember]
		private string connection1Name;
		[DataMember]
		private string connection2Name;
		[DataMember]
		private string objectType1;
		[DataMember]
		private string objectType2;
		[DataMember]
		private bool isUnmappingRun = false;
		[DataMember]
		private bool isQuickRun;
		[DataMember]
		private bool isScheduled = false;
		/// <summary>
		/// Created with the object and never replaced, so Counters has no setter and callers add
		/// counters to this instance in place.
		/// </summary>
		[DataMember]
		private readonly QcCounterCollection counters = new QcCounterCollection();
		#endregion

		public override string RunName
		{
			get
			{
				// For objectType1 "Contact", connection1Name "A", objectType2 "Person" and
				// connection2Name "B", a mapping run gives "Map: Contact(A) <=> Person(B)"; an
				// unmapping run gives the same text starting with "Unmap: ".
				var sb = new StringBuilder();
				if (isUnmappingRun) sb.Append("Unmap: ");
				else sb.Append("Map: ");
				sb.Append(objectType1);
				sb.AppendFormat("({0})", connection1Name);
				sb.Append(" <=> ");
				sb.Append(objectType2);
				sb.AppendFormat("({0})", connection2Name);
				return sb.ToString();
			}
		}

		public override SyncHistoryRunType RunType
		{
			get { return SyncHistoryRunType.MappingRun; }
		}

		public override RunStatus Status
		{
			get
			{
				// The error message is checked first, so a run with both an error message and
				// error counters reports Failed, not PartialSuccess.
				if (!string.IsNullOrEmpty(ErrorMessage)) return RunStatus.Failed;
				if (counters.HasErrorCounters()) return RunStatus.PartialSuccess;
				return RunStatus.Success;
			}
		}

		#region IMappingSyncHistoryRun members

		public long RunId
		{
			get { return runId; }
			set { runId = value; }
		}

		public bool IsUnmappingRun
		{
			get { return isUnmappingRun; }
			set { isUnmappingRun = value; }
		}

		public Guid LinkedConnectionsPairId
		{
			get { return connectionsPairId; }
			set { connectionsPairId = value; }
		}

		public Guid LinkedObjectTypesPairId
		{
			get { return typesPairId; }
			set { typesPairId = value; }
		}

		public Guid Connection1Id
		{
			get { return connection1Id; }
			set { connection1Id = value; }
		}

		public Guid Connection2Id
		{
			get { return connection2Id; }
			set { connection2Id = value; }
		}

		public string ConnectionName(Guid connectionId)
		{
			// Side 1 is tested first, so if both stored ids are equal the side 1 name is returned;
			// an id matching neither side throws instead of returning null.
			if (connection1Id == connectionId) return connection1Name;
			if (connection2Id == connectionId) return connection2Name;
			throw new ArgumentOutOfRangeException("connectionId");
		}

		public string ObjectType(Guid connectionId)
		{
			// Same matching rule as ConnectionName: side 1 wins on equal ids, and an unknown id
			// throws ArgumentOutOfRangeException.
			if (connection1Id == connectionId) return objectType1;
			if (connection2Id == connectionId) return objectType2;
			throw new ArgumentOutOfRangeException("connectionId");
		}

		public bool IsScheduled
		{
			get { return isScheduled; }
			set { isScheduled = value; }
		}

		/// <summary>True for a run started for single objects rather than for the whole scope.</summary>
		public bool IsQuickRun
		{
			get { return isQuickRun; }
			set { isQuickRun = value; }
		}

		/// <summary>
		/// This is the same collection Status reads, so adding an error counter through it turns a
		/// Success run into PartialSuccess.
		/// </summary>
		public QcCounterCollection Counters
		{
			get { return counters; }
		}
		#endregion

		/// <summary>
		/// These set the values that RunName, ConnectionName and ObjectType return; side 1 here
		/// pairs with Connection1Id, side 2 with Connection2Id.
		/// </summary>
		public String ObjectType1
		{
			get { return objectType1; }
			set { objectType1 = value; }
		}

		public String ObjectType2
		{
			get { return objectType2; }
			set { objectType2 = value; }
		}

		public String Connection1Name
		{
			get { return connection1Name; }
			set { connection1Name = value; }
		}

		public String Connection2Name
		{
			get { return connection2Name; }
			set { connection2Name = value; }
		}
	}
	// MappingSyncHistoryRun

	[DataContract]
	public class WorkflowStepSyncHistoryRun : SyncHistoryRunBase, IWorkflowStepSyncHistoryRun
	{
		#region Fields
		[DataMember]
		private long workflowRunId;
		[DataMember]
		private long stepRunId;
		[DataMember]
		private string workflowName;
		/// <summary>
		/// RunName reads DisplayName from this step, so StepConfig must be set before RunName is
		/// read.
		/// </summary>
		[DataMember]
		private Common.Configuration.WorkflowStep stepConfig;
		[DataMember]
		private string sourceConnectionName;
		[DataMember]
		private string targetConnectionName;
		[DataMember]
		private readonly QcCounterCollection counters = new QcCounterCollection();
		#endregion

		public override string RunName
		{
			get { return stepConfig.DisplayName; }
		}

		public override SyncHistoryRunType RunType
		{
			get { return SyncHistoryRunType.WorkflowStepRun; }
		}

		public override RunStatus Status
		{
			get
			{
				// Same order as the mapping run: an error message outranks error counters.
				if (!string.IsNullOrEmpty(ErrorMessage)) return RunStatus.Failed;
				if (counters.HasErrorCounters()) return RunStatus.PartialSuccess;
				return RunStatus.Success;
			}
		}

		#region Public methods

		public long WorkflowRunId
		{
			get { return workflowRunId; }
			set { workflowRunId = value; }
		}

		public long StepRunId
		{
			get { return stepRunId; }
			set { stepRunId = value; }
		}

		public string WorkflowName
		{
			get { return workflowName; }
			set { workflowName = value; }
		}

		public Common.Configuration.WorkflowStep StepConfig
		{
			get { return stepConfig; }
			set { stepConfig = value; }
		}

		public string SourceConnectionName
		{
			get { return sourceConnectionName; }
			set { sourceConnectionName = value; }
		}

		public string TargetConnectionName
		{
			get { return targetConnectionName; }
			set { targetConnectionName = value; }
		}

		public QcCounterCollection Counters
		{
			get { return counters; }
		}
		#endregion
	}
	//WorkflowStepSyncHistoryRun

	[DataContract]
	public class WorkflowSyncHistoryRun : SyncHistoryRunBase, IWorkflowSyncHistoryRun
	{
		#region Fields
		[DataMember]
		private long runId;
		[DataMember]
		private Guid workflowId;
		[DataMember]
		private string workflowName;
		[DataMember]
		private bool isScheduled = false;
		/// <summary>
		/// This run has no counter collection; Status reads only this flag, so it stays Success
		/// unless an error message is set or a caller sets HasErrorCounters.
		/// </summary>
		[DataMember]
		private bool hasErrorCounters = false;
		[DataMember]
		private bool isQuickRun;
		#endregion

		public override string RunName
		{
			get { return workflowName; }
		}

		public override SyncHistoryRunType RunType
		{
			get { return SyncHistoryRunType.WorkflowRun; }
		}

		public override RunStatus Status
		{
			get
			{
				if (!string.IsNullOrEmpty(ErrorMessage)) return RunStatus.Failed;
				if (hasErrorCounters) return RunStatus.PartialSuccess;
				return RunStatus.Success;
			}
		}

		#region Public methods

		public long RunId
		{
			get { return runId; }
			set { runId = value; }
		}

		public Guid WorkflowId
		{
			get { return workflowId; }
			set { workflowId = value; }
		}

		public bool IsScheduled
		{
			get { return isScheduled; }
			set { isScheduled = value; }
		}

		/// <summary>True for a run started for single objects rather than for the whole scope.</summary>
		public bool IsQuickRun
		{
			get { return isQuickRun; }
			set { isQuickRun = value; }
		}

		public string WorkflowName
		{
			get { return workflowName; }
			set { workflowName = value; }
		}

		public bool HasErrorCounters
		{
			get { return hasErrorCounters; }
			set { hasErrorCounters = value; }
		}
		#endregion
	}
	#endregion
}
