/*
 * Creates and deletes jobs and finds them by entry; the Scheduler implementation below holds at
 * most one job per entry.
 */
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Scheduling
{
    public interface ISchedulerJobManager
    {
        ISchedulerJob CreateSchedulerJob(IScheduleEntry scheduleEntry, ITimetable schedule);

        void DeleteSchedulerJob(ISchedulerJob job);

        bool IsEntryUnderScheduler(IScheduleEntry entry);

        ISchedulerJob GetSchedulerJobByEntry(IScheduleEntry scheduleEntry);
    }
}
