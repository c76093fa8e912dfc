/*
 * Runs, stops or cancels a given scheduler job from outside it.
 */
namespace JalneBex.Scheduling
{
	public interface ISchedulerJobRunner
	{
		void Run(ISchedulerJob job);
		void Stop(ISchedulerJob job);
		void Cancel(ISchedulerJob job);
	}
}
