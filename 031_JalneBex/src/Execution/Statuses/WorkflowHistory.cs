/*
 * Holds read-only status snapshots for a mapping run, a workflow run and a single workflow step,
 * each with its stage, counters or step list, error text and start and end times. State lives in
 * private readonly fields marked as data members, so the objects travel through DataContract
 * serialization and are read back through getter-only properties. WorkflowStatus keeps the step
 * statuses exactly as they were passed in and builds a WorkflowStepStatusCollection from them on
 * first read. Constructors only copy their arguments and check none of them.
 */
using System;
using System.Runtime.Serialization;

using JalneBex.Common.Configuration;
using JalneBex.Counters;

namespace JalneBex.Execution.Statuses
{
	/// <summary>
	/// Status of one run between two connections and their object types; the per-connection values
	/// are stored as numbered pairs and picked by connection id through ConnectionName and
	/// ObjectType.
	/// </summary>
	[DataContract]
	public class MappingStatus
	{
		/// <summary>
		/// No DataMember sets a Name, so the serialized member names are these field names;
		/// renaming a field changes the serialized shape even if its property keeps its name.
		/// </summary>
		[DataMember]
		private readonly long runId;

		[DataMember]
		private readonly bool isUnmappingRun;

		[DataMember]
		private readonly Guid connectionsPairId;

		[DataMember]
		private readonly Guid typesPairId;

		[DataMember]
		private readonly Guid connection1Id;

		[DataMember]
		private readonly Guid connection2Id;

		[DataMember]
		private readonly string connection1Name;

		[DataMember]
		private readonly string connection2Name;

		[DataMember]
		private readonly string objectType1;

		[DataMember]
		private readonly string objectType2;

		[DataMember]
		private readonly ExecutionStage stage;

		[DataMember]
		private readonly ExecutionMode mode;

		[DataMember]
		private readonly QcCounterCollection counters;

		[DataMember]
		private readonly string errorMessage;

		[DataMember]
		private readonly Guid serviceId;

		[DataMember]
		private readonly string serviceName;

		[DataMember]
		private readonly bool isScheduled;

		[DataMember]
		private readonly DateTime startTime;

		[DataMember]
		private readonly DateTime endTime;

		/// <summary>
		/// Every argument is stored as given, nulls included, and no id is compared, so
		/// connection1Id equal to connection2Id is accepted here.
		/// </summary>
		public MappingStatus(long runId, bool isUnmappingRun, Guid connectionsPairId, Guid typesPairId,
			Guid connection1Id, Guid connection2Id, string connection1Name, string connection2Name,
			string objectType1, string objectType2, ExecutionMode mode, ExecutionStage stage,
			QcCounterCollection counters, string errorMessage,
			Guid serviceId, string serviceName, bool isScheduled, DateTime startTime, DateTime endTime)
		{
			this.runId = runId;
			this.isUnmappingRun = isUnmappingRun;
			this.serviceId = serviceId;
			this.serviceName = serviceName;
			this.isScheduled = isScheduled;
			this.startTime = startTime;
			this.endTime = endTime;

			this.connectionsPairId = connectionsPairId;

			this.connection1Id = connection1Id;
			this.connection2Id = connection2Id;

			this.connection1Name = connection1Name;
			this.connection2Name = connection2Name;

			this.objectType1 = objectType1;
			this.objectType2 = objectType2;
			this.typesPairId = typesPairId;

			this.mode = mode;
			this.stage = stage;
			this.counters = counters;
			this.errorMessage = errorMessage;
		}

		public long RunId { get { return runId; } }

		public bool IsUnmappingRun { get { return isUnmappingRun; } }

		public Guid LinkedConnectionsPairId { get { return connectionsPairId; } }

		public Guid LinkedObjectTypesPairId { get { return typesPairId; } }

		public Guid Connection1Id { get { return connection1Id; } }

		public Guid Connection2Id { get { return connection2Id; } }

		/// <summary>
		/// Tests connection1Id first, so when both ids are equal the first name is always returned;
		/// an id matching neither throws ArgumentOutOfRangeException instead of returning null. For
		/// example, with connection1Id A and connection2Id B, passing B returns connection2Name.
		/// </summary>
		public string ConnectionName(Guid connectionId) {
			if (connection1Id == connectionId) return connection1Name;
			else if (connection2Id == connectionId) return connection2Name;
			else throw new ArgumentOutOfRangeException("connectionId");
		}

		/// <summary>
		/// Same lookup as ConnectionName, with the same first-match and throwing rules, but
		/// returning the object type.
		/// </summary>
		public string ObjectType(Guid connectionId) {
			if (connection1Id == connectionId) return objectType1;
			else if (connection2Id == connectionId) return objectType2;
			else throw new ArgumentOutOfRangeException("connectionId");
		}

		public ExecutionStage Stage { get { return stage; } }

		public ExecutionMode Mode { get { return mode; } }

		public QcCounterCollection Counters { get { return counters; } }

		public string ErrorMessage { get { return errorMessage; } }

		public Guid ServiceId { get { return serviceId; } }

		public string ServiceName { get { return serviceName; } }

		public bool IsScheduled { get { return isScheduled; } }

		public DateTime StartTime { get { return startTime; } }

		/// <summary>DateTime.MinValue until the run is finished.</summary>
		public DateTime EndTime { get { return endTime; } }
	}

	/// <summary>
	/// Status of a workflow run, with the step running now and the statuses of all its steps.
	/// </summary>
	[DataContract]
	public class WorkflowStatus
	{
		[DataMember]
		private readonly long runId;

		[DataMember]
		private readonly Guid workflowId;

		[DataMember]
		private readonly ExecutionStage stage;

		[DataMember]
		private readonly ExecutionMode mode;

		[DataMember]
		private readonly WorkflowStepStatus currentStepStatus;

		/// <summary>
		/// The step sequence as it was passed to the constructor; this field, not the collection
		/// built from it, is the one that gets serialized.
		/// </summary>
		[DataMember]
		private readonly System.Collections.Generic.IEnumerable<WorkflowStepStatus> stepStatusesOriginal;

		[DataMember]
		private readonly string errorMessage;

		/// <summary>
		/// Not a data member, so it is null after construction and also after deserialization,
		/// which runs no constructor; StepStatuses fills it on first read.
		/// </summary>
		private WorkflowStepStatusCollection stepStatuses;

		[DataMember]
		private readonly string workflowName;

		[DataMember]
		private readonly Guid serviceId;

		[DataMember]
		private readonly string serviceName;

		[DataMember]
		private readonly bool isScheduled;

		[DataMember]
		private readonly DateTime startTime;

		[DataMember]
		private readonly DateTime endTime;

		/// <summary>
		/// The stepStatuses argument is kept as passed, not copied, so a lazily evaluated sequence
		/// is not enumerated here; StepStatuses enumerates it on first read.
		/// </summary>
		public WorkflowStatus(long runId, Guid workflowId, string workflowName, ExecutionMode mode, ExecutionStage stage,
			WorkflowStepStatus currentStepStatus, System.Collections.Generic.IEnumerable<WorkflowStepStatus> stepStatuses, string errorMessage,
			Guid serviceId, string serviceName, bool isScheduled, DateTime startTime, DateTime endTime)
		{
			this.runId = runId;
			this.workflowId = workflowId;
			this.workflowName = workflowName;
			this.serviceId = serviceId;
			this.serviceName = serviceName;
			this.isScheduled = isScheduled;
			this.startTime = startTime;
			this.endTime = endTime;

			this.mode = mode;
			this.stage = stage;
			this.currentStepStatus = currentStepStatus;
			this.stepStatusesOriginal = stepStatuses;
			this.errorMessage = errorMessage;
		}

		public long RunId { get { return runId; } }

		public Guid WorkflowId { get { return workflowId; } }

		public string WorkflowName { get { return workflowName; } }

		public Guid ServiceId { get { return serviceId; } }

		public string ServiceName { get { return serviceName; } }

		public bool IsScheduled { get { return isScheduled; } }

		public DateTime StartTime { get { return startTime; } }

		/// <summary>DateTime.MinValue until the run is finished.</summary>
		public DateTime EndTime { get { return endTime; } }

		public ExecutionStage Stage { get { return stage; } }

		public ExecutionMode Mode { get { return mode; } }

		public WorkflowStepStatus CurrentStepStatus { get { return currentStepStatus; } }

		public WorkflowStepStatusCollection StepStatuses
		{
			get
			{
				// Built once and then cached, so later reads return the same collection; changes
				// made to it stay with this instance but never reach stepStatusesOriginal and are
				// not serialized.
				if (this.stepStatuses == null)
				{
					var res = new WorkflowStepStatusCollection();
					// A null sequence yields an empty collection rather than null, so callers need
					// no null check.
					if (this.stepStatusesOriginal != null)
						res.AddRange(this.stepStatusesOriginal);

					this.stepStatuses = res;
				}
				return this.stepStatuses;
			}
		}

		public string ErrorMessage { get { return errorMessage; } }
	}

	/// <summary>
	/// Status of one step in a workflow run, naming its source and target connections by id and
	/// name and carrying its own counters, error text and times.
	/// </summary>
	[DataContract]
	public class WorkflowStepStatus
	{
		[DataMember]
		private readonly long stepRunId;

		[DataMember]
		private readonly Guid stepId;

		[DataMember]
		private readonly string sourceConnectionName;

		[DataMember]
		private readonly string targetConnectionName;

		[DataMember]
		private readonly ExecutionStage stage;

		[DataMember]
		private readonly QcCounterCollection counters;

		[DataMember]
		private readonly string errorMessage;

		[DataMember]
		private readonly string stepName;

		[DataMember]
		private readonly SyncSettingsType stepType;

		[DataMember]
		private readonly Guid sourceConnectionId;

		[DataMember]
		private readonly Guid targetConnectionId;

		[DataMember]
		private readonly DateTime startTime;

		[DataMember]
		private readonly DateTime endTime;

		/// <summary>
		/// The message argument is stored as errorMessage and read back through ErrorMessage.
		/// </summary>
		public WorkflowStepStatus(long stepRunId, Guid stepId, string stepName, SyncSettingsType stepType,
			Guid sourceConnectionId, string sourceConnectionName, Guid targetConnectionId, string targetConnectionName,
			ExecutionStage stage, QcCounterCollection counters, string message, DateTime startTime, DateTime endTime)
		{
			this.stepRunId = stepRunId;
			this.stepId = stepId;
			this.stepName = stepName;
			this.stepType = stepType;
			this.sourceConnectionId = sourceConnectionId;
			this.targetConnectionId = targetConnectionId;
			this.startTime = startTime;
			this.endTime = endTime;
			this.sourceConnectionName = sourceConnectionName;
			this.targetConnectionName = targetConnectionName;
			this.stage = stage;
			this.counters = counters;
			this.errorMessage = message;
		}

		public long StepRunId { get { return stepRunId; } }

		public Guid StepId { get { return stepId; } }

		public string SourceConnectionName { get { return sourceConnectionName; } }

		public string TargetConnectionName { get { return targetConnectionName; } }

		public string StepName { get { return stepName; } }

		public SyncSettingsType StepType { get { return stepType; } }

		public Guid SourceConnectionId { get { return sourceConnectionId; } }

		public Guid TargetConnectionId { get { return targetConnectionId; } }

		public DateTime StartTime { get { return startTime; } }

		public DateTime EndTime { get { return endTime; } }

		public ExecutionStage Stage { get { return stage; } }

		public QcCounterCollection Counters { get { return counters; } }

		public string ErrorMessage { get { return errorMessage; } }
	}
}
