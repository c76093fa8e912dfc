/*
 * Runs and manages scheduler jobs, and exposes the current job list.
 */
using System.Collections.Generic;

namespace JalneBex.Scheduling
{
	public interface IScheduler : ISchedulerJobRunner, ISchedulerJobManager
	{
		IList<ISchedulerJob> SchedulerJobs { get; }
	}
}
