namespace Torritix.QuickConnect.ServiceModel.Internal
{
	/// <summary>
	/// Interface of a Quick Connect counter
	/// </summary>
	public interface IQcCounter
	{
		/// <summary>
		/// Descriptor of the counter.
		/// </summary>
		CounterDescriptor Descriptor { get; }

		/// <summary>
		/// Counted value.
		/// </summary>
		int Value { get; }

		/// <summary>
		/// Indicates whether the counter is completed
		/// </summary>
		bool IsCompleted { get; }

		/// <summary>
		/// Indicates whether counter results are available
		/// </summary>
		bool IsCounterResultsAvailable { get; }
	}
}
