/*
 * Serializable record of one counter's value between a start and end time, tied to a run,
 * workflow, connection and a numbered step, with no logic of its own.
 */
using System;
using System.Runtime.Serialization;
using JalneBex.Common.Configuration;
using JalneBex.Counters;

namespace JalneBex.ServiceModelPublic
{
	/// <summary>
	/// With DataContract, the serializer writes only members marked DataMember, so a property added
	/// without that attribute is not carried across.
	/// </summary>
	[DataContract]
	public class QCSyncHistoryStepCounter
	{
		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public QcCounterType CounterType { get; set; }

		[DataMember]
		public int Value { get; set; }

		[DataMember]
		public DateTime StartTime { get; set; }

		[DataMember]
		public DateTime EndTime { get; set; }

		[DataMember]
		public long RunId { get; set; }

		[DataMember]
		public string WorkflowName { get; set; }

		[DataMember]
		public string ConnectionName { get; set; }

		[DataMember]
		public long StepRunId { get; set; }

		[DataMember]
		public string StepName { get; set; }

		[DataMember]
		public SyncSettingsType StepType { get; set; }

		[DataMember]
		public int StepNumber { get; set; }

		[DataMember]
		public bool IsCounterResultsAvailable { get; set; }
	}
}
