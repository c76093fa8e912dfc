/*
 * Runs a timetable every given number of hours and minutes, counting in whole minutes. For a
 * 90-minute period starting at 08:00, a current time of 11:20 gives 200 elapsed minutes, 2 whole
 * periods and a next time of 12:30. The parameterless constructor leaves the period at zero, so
 * GetNextTime throws once the start has passed unless ReadXml has set a period.
 */
using System;

// ReSharper disable once CheckNamespace
namespace Torritix.QuickConnect.ServiceModel.Internal
{
    [Serializable]
    public class HourlyTimetable : BaseTimetable
    {
        public HourlyTimetable()
        {
        }


        public HourlyTimetable(DateTime startDateTime, int periodHoursPart, int periodMinutesPart)
            : base(startDateTime, new TimeSpan(periodHoursPart, periodMinutesPart, 0), ScheduleType.Hourly)
        {
        }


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

            var timeGap = currentTime - StartDateTime;
            var nextWorkingInterval = GetRemainder(timeGap, (int)timeGap.TotalMinutes, (int)Period.TotalMinutes);

            return currentTime + nextWorkingInterval;
        }
    }
}
