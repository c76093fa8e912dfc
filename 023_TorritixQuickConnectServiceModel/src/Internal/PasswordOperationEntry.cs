using System;
using System.Linq;
using System.Runtime.Serialization;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
	/// <summary>
	/// Information transfer object used to send password update operation from Engine service to Transformation service
	/// </summary>
	[DataContract]
	public class PasswordOperationEntry : IOperation
	{
		/// <summary>
		/// Always PasswordSynchronization, so this value is not serialized and needs no setter.
		/// </summary>
		public OperationType Type
		{
			get { return OperationType.PasswordSynchronization; }
		}

		/// <summary>
		/// ID of an operation which is used for properly locking and posting back results of this operation.
		/// </summary>
		[DataMember]
		public long Id { get; set; }

		/// <summary>
		/// Id of an operation taken from the input table or CSV file
		/// </summary>
		[DataMember]
		public long InputId { get; set; }

		/// <summary>
		/// UTC time of the last change of a password in a source directory
		/// </summary>
		[DataMember]
		public DateTime OriginalUtcTime { get; set; }

		/// <summary>
		/// The time on or after which the user object's password should be synchronized between connections. NULL indicates that the synchronization should take place as soon as practically possible.
		/// </summary>
		[DataMember]
		public DateTime? ApplyTime { get; set; }

		/// <summary>
		/// ID of the rule which should be used for synchronization
		/// </summary>
		[DataMember]
		public Guid RuleId { get; set; }

		/// <summary>
		/// The ID of a source connection to find an association from a source attribute
		/// </summary>
		[DataMember]
		public Guid SourceConnectionId { get; set; }

		/// <summary>
		/// The ID of a target connection to find an association to a target attribute
		/// </summary>
		[DataMember]
		public Guid TargetConnectionId { get; set; }

		/// <summary>
		/// Properties of the source system entry
		/// </summary>
		[DataMember]
		public SystemEntry SourceObject { get; set; }

		/// <summary>
		/// Properties of the target system entry
		/// </summary>
		[DataMember]
		public SystemEntry TargetObject { get; set; }

		/// <summary>
		/// A primary object ID of a source object
		/// </summary>
		[DataMember]
		public Guid SourceObjectId { get; set; }

		/// <summary>
		/// A primary object ID of a target object
		/// </summary>
		[DataMember]
		public Guid TargetObjectId { get; set; }

		/// <summary>
		/// A request which should be evaluated to determine a target object to synchronize a password
		/// </summary>
		[DataMember]
		public Request OperationRequest { get; set; }

		/// <summary>
		/// An optional request which should be evaluated to back-synchronize a password
		/// </summary>
		[DataMember]
		public Request BackSyncRequest { get; set; }

		/// <summary>
		/// New password which have to be applied to a target object
		/// </summary>
		public string Password { get; set; }

		/// <summary>
		/// True if the operation was marked as failed on Transformation
		/// </summary>
		[DataMember]
		public bool IsFailed { get; set; }

		/// <summary>
		/// The current number of retries for this operation
		/// </summary>
		[DataMember]
		public int RetryCount { get; set; }

		/// <summary>
		/// ID of a service instance which received the operation. Used in order to avoid losing the operations when service is uninstalled.
		/// </summary>
		[DataMember]
		public Guid ServiceId { get; set; }
	}
}
