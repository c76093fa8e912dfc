/*
 * Runs a timetable every whole number of days from a start time. Before the start, the next time
 * is the start itself; afterwards GetNextTime counts the whole days elapsed and asks GetRemainder
 * for the time left to the next multiple of the period. The parameterless constructor starts now
 * with a one-day period.
 */
using System;

// ReSharper disable once CheckNamespace
namespace Torritix.QuickConnect.ServiceModel.Internal
{
    [Serializable]
    public class DailyTimetable : BaseTimetable
    {
        public DailyTimetable()
            : base(DateTime.Now, TimeSpan.FromDays(1), ScheduleType.Daily)
        {
        }


        public DailyTimetable(DateTime startDateTime, Int32 periodDays)
            : base(startDateTime, new TimeSpan(periodDays, 0, 0, 0), ScheduleType.Daily)
        {
        }


        protected override long TicksPerUnit
        {
            get { return TimeSpan.FromDays(1).Ticks; }
        }


        public override DateTime GetNextTime(DateTime currentTime)
        {
            if (StartDateTime > currentTime)
            {
                return StartDateTime;
            }

            var timeGap = currentTime - StartDateTime;
            var nextWorkingInterval = GetRemainder(timeGap, (int)timeGap.TotalDays, (int)Period.TotalDays);

            return currentTime + nextWorkingInterval;
        }
    }
}
