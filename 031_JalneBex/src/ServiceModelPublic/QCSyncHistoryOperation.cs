using System.Runtime.Serialization;
using JalneBex.Common.Configuration;
using JalneBex.Common.Requests;
using JalneBex.ConnectorModel;
using JalneBex.Counters;

namespace JalneBex.ServiceModelPublic
{
	/// <summary>
	/// One operation reported by a registered counter during a sync step. Property names are the
	/// wire names, so renaming one breaks existing clients. Either object may be null and either
	/// connection name may read UNKNOWN, so readers should check both before use. ErrorMessage can
	/// be missing even for a failed operation.
	/// </summary>
	[DataContract]
	public class QCSyncHistoryOperation
	{
		/// <summary>
		/// Connection Name where object is taken from (can be UNKNOWN)
		/// </summary>
		[DataMember]
		public string SrcConnectionName { get; set; }

		/// <summary>
		/// Source object, might contain unresolved or deleted entries (can be NULL)
		/// </summary>
		[DataMember]
		public SystemEntry SrcObject { get; set; }

		/// <summary>
		/// Connection Name where object should be written to (can be UNKNOWN)
		/// </summary>
		[DataMember]
		public string DstConnectionName { get; set; }

		/// <summary>
		/// Destination object, might contain unresolved or deleted entries (can be NULL)
		/// </summary>
		[DataMember]
		public SystemEntry DstObject { get; set; }

		/// <summary>
		/// Requested operation
		/// </summary>
		[DataMember]
		public Request Request { get; set; }

		/// <summary>
		/// Type of registered counter, that reported this operation
		/// </summary>
		[DataMember]
		public QcCounterType CounterType { get; set; }

		/// <summary>
		/// Name of registered counter, that reported this operation
		/// </summary>
		[DataMember]
		public string CounterName { get; set; }

		/// <summary>
		/// Type of step, that reported this operation
		/// </summary>
		[DataMember]
		public SyncSettingsType StepType { get; set; }

		/// <summary>
		/// Name of step, that reported this operation
		/// </summary>
		[DataMember]
		public string StepName { get; set; }

		/// <summary>
		/// Number of step, that reported this operation
		/// </summary>
		[DataMember]
		public int StepNumber { get; set; }

		/// <summary>
		/// Error message for failed operation (if available)
		/// </summary>
		[DataMember]
		public string ErrorMessage { get; set; }
	}
}
