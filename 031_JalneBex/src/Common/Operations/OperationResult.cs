/*
 * Records the outcome of one operation: the operation itself, when it ran, the service that ran
 * it, and an error message from which the failure flag is derived.
 */
using JalneBex.Common;

namespace JalneBex.Common.Operations
{
	public class OperationResult : IOperationResult<IOperation>
	{
		private IOperation operation;
		public IOperation Operation
		{
			get { return operation; }
			set { operation = value; }
		}

		private System.DateTime operationTime;
		public System.DateTime OperationTime
		{
			get { return operationTime; }
			set { operationTime = value; }
		}

		private System.Guid serviceId;
		public System.Guid ServiceId
		{
			get { return serviceId; }
			set { serviceId = value; }
		}

		private string serviceName;
		public string ServiceName
		{
			get { return serviceName; }
			set { serviceName = value; }
		}

		/// <summary>
		/// There is no separate flag. For example, an ErrorMessage of null or "" reports success,
		/// and any non-empty text reports failure.
		/// </summary>
		public bool IsFailed
		{
			get { return !string.IsNullOrEmpty(errorMessage); }
		}

		private string errorMessage;
		public string ErrorMessage
		{
			get { return errorMessage; }
			set { errorMessage = value; }
		}
	}
}
