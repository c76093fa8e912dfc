using System;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
	/// <summary>
	/// An interface of an operation.
	/// </summary>
	public interface IOperation
	{
		/// <summary>
		/// The kind of the operation.
		/// </summary>
		OperationType Type { get; }

		/// <summary>
		/// The ID of the source connection.
		/// </summary>
		Guid SourceConnectionId { get; }

		/// <summary>
		/// The source object.
		/// </summary>
		Torritix.QuickConnect.UnifiedConnectorModel.SystemEntry SourceObject { get; }

		/// <summary>
		/// The ID of the target connection.
		/// </summary>
		Guid TargetConnectionId { get; }

		/// <summary>
		/// The target object.
		/// </summary>
		Torritix.QuickConnect.UnifiedConnectorModel.SystemEntry TargetObject { get; }

		/// <summary>
		/// The request of the operation.
		/// </summary>
		Request OperationRequest { get; }

		/// <summary>
		/// The back-sync request of the operation.
		/// </summary>
		Request BackSyncRequest { get; }
	}
}
