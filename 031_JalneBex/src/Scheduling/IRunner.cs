/*
 * Control contract with Run, Stop and Cancel, shared by schedules and scheduler jobs.
 */
namespace JalneBex.Scheduling
{
	public interface IRunner
	{
		void Run();
		void Stop();
		void Cancel();
	}
}
