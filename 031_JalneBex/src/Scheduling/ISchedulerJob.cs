/*
 * An identified, runnable pairing of one schedule entry with its timetable.
 */
using System;

namespace JalneBex.Scheduling
{
	public interface ISchedulerJob : IRunner
	{
		Guid Id { get; }
		IScheduleEntry ScheduleEntry { get; }
		ITimetable Timetable { get; }
	}
}
