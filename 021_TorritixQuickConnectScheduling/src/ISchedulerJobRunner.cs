/*
 * Runs, stops or cancels a given scheduler job for the caller.
 */
namespace Torritix.QuickConnect.Scheduling
{
    public interface ISchedulerJobRunner
    {
        void Run(ISchedulerJob job);

        void Stop(ISchedulerJob job);

        void Cancel(ISchedulerJob job);
    }
}
