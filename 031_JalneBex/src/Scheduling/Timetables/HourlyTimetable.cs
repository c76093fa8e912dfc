/*
 * Gives the next run time for a period made of hours and minutes, counting in minutes. Before the
 * start time, the start is returned. Otherwise the elapsed minutes and the period in minutes go to
 * the base class's GetRemainder, and its result is added to the current time.
 */
using System;

namespace JalneBex.Scheduling.Timetables
{
    [Serializable]
    public class HourlyTimetable : BaseTimetable
    {
        public HourlyTimetable()
        {
            
        }

        public HourlyTimetable(DateTime startDateTime, int periodHoursPart, int periodMinutesPart)
            : base(startDateTime, new TimeSpan(periodHoursPart, periodMinutesPart, 0), ScheduleType.Hourly) { }

        protected override long TicksPerUnit
        {
            get { return TimeSpan.TicksPerMinute; }
        }

        public override DateTime GetNextTime(DateTime currentTime)
        {
            if (StartDateTime > currentTime)
            {
                return StartDateTime;
            }

            var deltaTimespan = currentTime - StartDateTime;
            // For example, a period of 1 hour 30 minutes gives 90, and an elapsed 100.7 minutes
            // truncates to 100.
            var timespanUpToNextTime = GetRemainder(deltaTimespan, (int)deltaTimespan.TotalMinutes, (int) Period.TotalMinutes);
            return currentTime + timespanUpToNextTime;
        }
    }
}
