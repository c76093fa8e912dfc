namespace Torritix.QuickConnect.ServiceModel.Internal
{
	/// <summary>
	/// The operation counters every workflow step run reports, whatever its connections.
	/// </summary>
	public static class WellKnownCounterDescriptors
	{
		public static readonly OperationsCounterDescriptor TestModeOperationsCounterDescriptor = new OperationsCounterDescriptor(QcCounterType.TestModeOperations);

		public static readonly OperationsCounterDescriptor OperationCreationErrorsCounterDescriptor = new OperationsCounterDescriptor(QcCounterType.OperationCreationErrors);

		public static readonly OperationsCounterDescriptor SuccessOperationsCounterDescriptor = new OperationsCounterDescriptor(QcCounterType.SuccessOperations);

		public static readonly OperationsCounterDescriptor FailedOperationsCounterDescriptor = new OperationsCounterDescriptor(QcCounterType.FailedOperations);
	}
}
