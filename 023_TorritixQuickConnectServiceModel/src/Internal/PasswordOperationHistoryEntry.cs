using System;
using System.Runtime.Serialization;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
	/// <summary>
	/// One finished password synchronization. It acts as both the operation and its result, so
	/// Operation returns this same object.
	/// </summary>
	[DataContract]
	public class PasswordOperationHistoryEntry : IOperation, IOperationResult, IOperationResult<IOperation>
	{
		/// <summary>
		/// Always PasswordSynchronization; not serialized because it is fixed.
		/// </summary>
		public OperationType Type
		{
			get { return OperationType.PasswordSynchronization; }
		}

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
		/// A request which was evaluated to determine a target object to synchronize a password
		/// </summary>
		[DataMember]
		public Request OperationRequest { get; set; }

		/// <summary>
		/// An optional request which was evaluated to back-synchronize a password
		/// </summary>
		[DataMember]
		public Request BackSyncRequest { get; set; }

		/// <summary>
		/// Stored operation
		/// </summary>
		public IOperation Operation
		{
			// Returns this object, so the result and its operation always share the same fields.
			get { return this; }
		}

		/// <summary>
		/// Time when an operation was finished
		/// </summary>
		[DataMember]
		public DateTime OperationTime { get; set; }

		/// <summary>
		/// Error message if the operation was failed
		/// </summary>
		[DataMember]
		public string ErrorMessage { get; set; }

		/// <summary>
		/// True if the operation was marked as failed on Transformation
		/// </summary>
		[DataMember]
		public bool IsFailed { get; set; }

		/// <summary>
		/// ID of a service instance which received the operation. Used in order to avoid losing the operations when service is uninstalled.
		/// </summary>
		[DataMember]
		public Guid ServiceId { get; set; }

		/// <summary>
		/// Name of a service instance which received the operation. Used in order to avoid losing the operations when service is uninstalled.
		/// </summary>
		[DataMember]
		public string ServiceName { get; set; }

		/// <summary>
		/// A destination object together with attributes to store in the connector database
		/// </summary>
		[DataMember]
		public SystemEntry ResultObject { get; set; }

		/// <summary>
		/// A destination object together with attributes to store in the connector database
		/// </summary>
		[DataMember]
		public SystemEntry BackSyncResultObject { get; set; }
	}
}
