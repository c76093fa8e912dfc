/*
 * Creates, deletes, looks up and runs scheduler jobs, and lists every job it holds.
 */
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Scheduling
{
    public interface IScheduler : ISchedulerJobRunner, ISchedulerJobManager
    {
        IList<ISchedulerJob> SchedulerJobs { get; }
    }
}
