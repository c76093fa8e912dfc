/*
 * A password synchronization history record that is both an operation and that operation's result:
 * Operation returns the entry itself, Type is fixed to PasswordSynchronization and
 * OperationRequest is always null.
 */
using System;
using System.Runtime.Serialization;

using JalneBex.Common.Operations;
using JalneBex.Common.Requests;
using JalneBex.ConnectorModel;

namespace JalneBex.PasswordService.Entries
{
	[DataContract]
	public class PasswordOperationHistoryEntry : IOperation, IOperationResult<IOperation>
	{
		public OperationType Type { get { return OperationType.PasswordSynchronization; } }

		[DataMember]
		public long InputId { get; set; }

		[DataMember]
		public DateTime OriginalUtcTime { get; set; }

		[DataMember]
		public Guid SourceConnectionId { get; set; }

		[DataMember]
		public Guid TargetConnectionId { get; set; }

		[DataMember]
		public SystemEntry SourceObject { get; set; }

		[DataMember]
		public SystemEntry TargetObject { get; set; }

		/// <summary>
		/// Type, OperationRequest and Operation are computed instead of stored, so they carry no
		/// DataMember attribute and still read the same after deserialization.
		/// </summary>
		public Request OperationRequest { get { return null; } }

		public IOperation Operation { get { return this; } }

		[DataMember]
		public DateTime OperationTime { get; set; }

		[DataMember]
		public string ErrorMessage { get; set; }

		[DataMember]
		public bool IsFailed { get; set; }

		[DataMember]
		public Guid ServiceId { get; set; }

		[DataMember]
		public string ServiceName { get; set; }
	}
}
