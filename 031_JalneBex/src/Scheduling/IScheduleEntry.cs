/*
 * A unit of scheduled work, invoked through Execute.
 */
namespace JalneBex.Scheduling
{
	public interface IScheduleEntry
	{
		void Execute();
	}
}
