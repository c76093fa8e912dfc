/*
 * Gives the next run time for a period of whole days. Before the start time, the start itself is
 * returned. Otherwise the time elapsed since the start, the whole days elapsed and the whole days
 * per period go to the base class's GetRemainder, and its result is added to the current time. The
 * default constructor starts now with a one-day period.
 */
using System;

namespace JalneBex.Scheduling.Timetables
{
    [Serializable]
    public class DailyTimetable : BaseTimetable
    {
        public DailyTimetable()
            : base(DateTime.Now, TimeSpan.FromDays(1d), ScheduleType.Daily){}

        public DailyTimetable(DateTime startDateTime, int periodDays)
            : base(startDateTime, new TimeSpan(periodDays, 0, 0, 0), ScheduleType.Daily) { }

        protected override long TicksPerUnit
        {
            get { return TimeSpan.TicksPerDay; }
        }

        public override DateTime GetNextTime(DateTime currentTime)
        {
            if ( StartDateTime > currentTime )
            {
                return StartDateTime;
            }

            var deltaTimespan = currentTime - StartDateTime;
            // The casts truncate, so an elapsed 3 days 5 hours counts as 3 days.
            var timespanUpToNextTime = GetRemainder(deltaTimespan, (int)deltaTimespan.TotalDays, (int) Period.TotalDays);

            log.Debug("Current time: {0}; Remainder up to next time: {1}", currentTime, timespanUpToNextTime);

            return currentTime + timespanUpToNextTime;
        }
    }
}
