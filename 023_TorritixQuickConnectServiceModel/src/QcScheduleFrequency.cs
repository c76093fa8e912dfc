/*
 * Wraps a BaseTimetable and exposes its start time, period and schedule type read-only. Instances
 * come from the static factories for hourly, daily and weekly schedules, or from the internal
 * constructor, which wraps a stored timetable or builds a default one. Settings code reads the
 * timetable back through the internal Timetable property.
 */
using System;

using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    public class QcScheduleFrequency : IQcScheduleFrequency
    {
        private BaseTimetable timetable;

        public DateTime StartDateTime
        {
            get { return timetable.StartDateTime; }
        }

        public TimeSpan Period
        {
            get { return timetable.Period; }
        }

        public ScheduleType ScheduleType
        {
            get { return timetable.ScheduleType; }
        }

        internal BaseTimetable Timetable
        {
            get { return timetable; }
        }

        /// <summary>
        /// Used only by the factories, which set the timetable field through object initializers.
        /// </summary>
        private QcScheduleFrequency()
        {
        }

        internal QcScheduleFrequency(BaseTimetable timetable)
        {
            this.timetable = timetable;

            // With no stored timetable, the default is a daily schedule starting now, truncated to
            // the minute. For example, 14:37:52.125 becomes 14:37:00 that day.
            if (timetable == null)
            {
                var timetableStartTime = DateTime.Now;
                var normalizedStartTime = new DateTime(
                    timetableStartTime.Year, timetableStartTime.Month, timetableStartTime.Day,
                    timetableStartTime.Hour, timetableStartTime.Minute, 0
                );
                // TimeSpan.FromDays(1).TotalDays is 1.0, so the cast gives a period of 1 day.
                this.timetable = new DailyTimetable(normalizedStartTime, (Int32)TimeSpan.FromDays(1).TotalDays);
            }
        }

        /// <summary>
        /// Arguments go straight to the timetable constructors without checks here.
        /// </summary>
        public static QcScheduleFrequency Hourly(
            DateTime startDateTime,
            int periodHoursPart,
            int periodMinutesPart
        )
        {
            var scheduleFrequency = new QcScheduleFrequency
            {
                timetable = new HourlyTimetable(startDateTime, periodHoursPart, periodMinutesPart)
            };
            return scheduleFrequency;
        }

        public static QcScheduleFrequency Daily(DateTime startDateTime, Int32 periodDays)
        {
            var scheduleFrequency = new QcScheduleFrequency {timetable = new DailyTimetable(startDateTime, periodDays)};
            return scheduleFrequency;
        }

        public static QcScheduleFrequency Weekly(DateTime startDateTime, Int32 periodWeeks)
        {
            var scheduleFrequency = new QcScheduleFrequency
            {
                timetable = new WeeklyTimetable(startDateTime, periodWeeks)
            };

            return scheduleFrequency;
        }
    }
}
