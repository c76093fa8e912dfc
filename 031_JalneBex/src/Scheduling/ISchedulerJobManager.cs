namespace JalneBex.Scheduling
{
	public interface ISchedulerJobManager
	{
		/// <summary>
		/// Creates the job but does not start it; call Run to start it.
		/// </summary>
		ISchedulerJob CreateSchedulerJob(IScheduleEntry scheduleEntry, ITimetable schedule);
		void DeleteSchedulerJob(ISchedulerJob job);

		/// <summary>
		/// Check that schedule entry is registered in Scheduler
		/// </summary>
		/// <param name="entry">schedule entry to check</param>
		/// <returns>true, if schedule entry is registered in Scheduler, otherwise false</returns>
		bool IsEntryUnderScheduler(IScheduleEntry entry);
		/// <summary>
		/// Returns null when the entry has no job, so call IsEntryUnderScheduler first.
		/// </summary>
		ISchedulerJob GetSchedulerJobByEntry(IScheduleEntry scheduleEntry);
	}
}
