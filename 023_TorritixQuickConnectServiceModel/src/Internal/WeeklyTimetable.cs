/*
 * Runs a timetable every given number of weeks, counted as multiples of seven days. For a two-week
 * period, a current time 20 days after the start gives 1 whole 14-day period and a next time 28
 * days after the start. The parameterless constructor starts now with a one-week period.
 */
using System;

// ReSharper disable once CheckNamespace
namespace Torritix.QuickConnect.ServiceModel.Internal
{
    [Serializable]
    public class WeeklyTimetable : BaseTimetable
    {
        public WeeklyTimetable()
            : base(DateTime.Now, TimeSpan.FromDays(7), ScheduleType.Weekly)
        {
        }


        public WeeklyTimetable(DateTime startDateTime, Int32 periodWeeks)
            : base(startDateTime, TimeSpan.FromDays(periodWeeks * 7), ScheduleType.Weekly)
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
