/*
 * A runnable schedule combining a timetable with a registrable list of entries.
 */
using System.Collections.Generic;

namespace JalneBex.Scheduling
{
	public interface ISchedule : IScheduleEntryRegistrator, IRunner
	{
		ITimetable Timetable { get; }
		IList<IScheduleEntry> ScheduleEntries { get; }
	}
}
