/*
 * Converts timetables to and from XML, choosing which concrete timetable class to deserialize from
 * the scheduleType attribute of the timetable element.
 */
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using JalneBex.Common;
using JalneBex.Scheduling;
using JalneBex.Scheduling.Timetables;

namespace JalneBex.ConfigurationManagers
{
    internal static class TimetableSerializer
    {
        public static ITimetable CreateFromXmlString(string xmlRepresentation)
        {
            // Matches the word inside the quotes in an opening tag like <timetable
            // scheduleType="Daily">, so that tag gives Daily and then a DailyTimetable. With
            // another attribute before scheduleType, or with no attribute at all, nothing matches
            // and Enum.Parse throws.
            var scheduleTypeRegex = new Regex("(?<=<timetable +scheduleType *= *\")\\w+(?=\" *>)");

            var match = scheduleTypeRegex.Match(xmlRepresentation);
            var scheduleType = (ScheduleType)System.Enum.Parse(typeof(ScheduleType), match.Value);

            switch (scheduleType)
            {
                case ScheduleType.Weekly:
                    return XmlTools.CreateFromXmlString<WeeklyTimetable>(xmlRepresentation);
                case ScheduleType.Daily:
                    return XmlTools.CreateFromXmlString<DailyTimetable>(xmlRepresentation);
                case ScheduleType.Hourly:
                    return XmlTools.CreateFromXmlString<HourlyTimetable>(xmlRepresentation);
            }

            // Reached by any parsed value other than the three handled, such as a digit string
            // that Enum.Parse accepts but the enum does not name.
            throw new System.InvalidOperationException(string.Format(
                "Unsupported schedule type! [{0}]",
                System.Enum.GetName(typeof(ScheduleType), scheduleType)));
        }

        public static string GetXmlRepresentation(ITimetable timetable)
        {
            return XmlTools.GetXmlRepresentation(timetable);
        }
    }
}
