/*
 * Declares a read-only counter: its descriptor, integer value, and completion and
 * result-availability flags.
 */
namespace JalneBex.Counters
{
    /// <summary>
    /// Represents countable things.
    /// </summary>
    public interface IQcCounter
    {
        CounterDescriptor Descriptor { get; }

        int Value { get; }
        bool IsCompleted { get; }
        bool IsCounterResultsAvailable { get; }
    }
}
