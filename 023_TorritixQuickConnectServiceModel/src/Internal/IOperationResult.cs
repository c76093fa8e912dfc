namespace Torritix.QuickConnect.ServiceModel.Internal
{
	/// <summary>
	/// An interface of an operation result.
	/// </summary>
	public interface IOperationResult : IOperationResult<IOperation>
	{
		/// <summary>
		/// A result object (if any).
		/// </summary>
		Torritix.QuickConnect.UnifiedConnectorModel.SystemEntry ResultObject { get;  }

		/// <summary>
		/// A back-sync result object (if any).
		/// </summary>
		Torritix.QuickConnect.UnifiedConnectorModel.SystemEntry BackSyncResultObject { get; }
	}

	/// <summary>
	/// An interface of an operation result parameterized with operation.
	/// </summary>
	public interface IOperationResult<TOperation> 
	{
		/// <summary>
		/// An operation, which produced the result.
		/// </summary>
		TOperation Operation { get; }

		/// <summary>
		/// UTC time of the result.
		/// </summary>
		System.DateTime OperationTime { get; }

		/// <summary>
		/// The ID of the service, which produced the result.
		/// </summary>
		System.Guid ServiceId { get; }

		/// <summary>
		/// The host name of the service, which produced the result.
		/// </summary>
		string ServiceName { get; }

		/// <summary>
		/// Indicates whether the result was failed.
		/// </summary>
		bool IsFailed { get; }

		/// <summary>
		/// An error message (if any) for the failed result.
		/// </summary>
		string ErrorMessage { get; }
	}
}
