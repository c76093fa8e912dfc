/*
 * A job that can be run, tying one schedule entry to a timetable and identified by a Guid.
 */
using System;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Scheduling
{
    public interface ISchedulerJob : IRunner
    {
        Guid Id { get; }

        IScheduleEntry ScheduleEntry { get; }

        ITimetable Timetable { get; }
    }
}
