/*
 * A timed set of entries that can be run, accepts entry registration, and exposes its timetable
 * and its entries.
 */
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Scheduling
{
    public interface ISchedule : IRunner, IScheduleEntryRegistrator
    {
        ITimetable Timetable { get; }

        IList<IScheduleEntry> ScheduleEntries { get; }
    }
}
