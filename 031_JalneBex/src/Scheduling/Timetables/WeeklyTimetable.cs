/*
 * Gives the next run time for a period of whole weeks, counting in days; periodWeeks of 2 becomes
 * a 14-day period. Before the start time, the start is returned. Otherwise the whole days elapsed
 * and the days per period go to the base class's GetRemainder, and its result is added to the
 * current time. The default constructor starts now with a weekly period.
 */
using System;

namespace JalneBex.Scheduling.Timetables
{
    [Serializable]
    public class WeeklyTimetable : BaseTimetable
    {
        public WeeklyTimetable()
            : base(DateTime.Now, TimeSpan.FromDays(7d), ScheduleType.Weekly) { }

        public WeeklyTimetable(DateTime startDateTime, int periodWeeks)
            : base(startDateTime, TimeSpan.FromDays(periodWeeks * 7), ScheduleType.Weekly) { }

        protected override long TicksPerUnit
        {
            get { return TimeSpan.TicksPerDay; }
        }

        public override DateTime GetNextTime(DateTime currentTime)
        {
            if (StartDateTime > currentTime)
            {
                return StartDateTime;
            }

            var deltaTimespan = currentTime - StartDateTime;
            var timespanUpToNextTime = GetRemainder(deltaTimespan, (int)deltaTimespan.TotalDays, (int) Period.TotalDays);

            log.Debug("Current time: {0}; Remainder up to next time: {1}", currentTime, timespanUpToNextTime);

            return currentTime + timespanUpToNextTime;
        }
    }
}
