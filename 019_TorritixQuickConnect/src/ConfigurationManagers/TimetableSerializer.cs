namespace Torritix.QuickConnect.ConfigurationManagers
{
    using System;
    using System.Text.RegularExpressions;
    using System.Xml.Serialization;

    using Torritix.QuickConnect.ServiceModel.Internal;
    using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

    /// <summary>
    /// A utility class allowing to simplify serialization and deserialization of the timetable objects
    /// </summary>
    internal static class TimetableSerializer
    {
        /// <summary>
        /// Creates an instance of Daily, Hourly or Weekly timetable from its XML representation.
        /// </summary>
        /// <param name="xmlRepresentation">The XML representation of a timetable.</param>
        /// <returns>An instance of Daily, Hourly or Weekly timetable.</returns>
        public static ITimetable CreateFromXmlString(string xmlRepresentation)
        {
            // Reads the scheduleType attribute of the opening timetable element. The text must be
            // in this exact form, with the attribute first and in double quotes; otherwise the
            // match is empty and Enum.Parse throws.
            var regex = new Regex("(?<=<timetable +scheduleType *= *\")\\w+(?=\" *>)");
            Match match = regex.Match(xmlRepresentation);
            // Enum.Parse throws ArgumentException for a name that is not a ScheduleType member.
            var scheduleType = (ScheduleType)Enum.Parse(typeof(ScheduleType), match.Value);
            switch (scheduleType)
            {
                case ScheduleType.Weekly:
                    return XmlTools.CreateFromXmlString<WeeklyTimetable>(xmlRepresentation);
                case ScheduleType.Daily:
                    return XmlTools.CreateFromXmlString<DailyTimetable>(xmlRepresentation);
                case ScheduleType.Hourly:
                    return XmlTools.CreateFromXmlString<HourlyTimetable>(xmlRepresentation);
                // Any ScheduleType value without its own case above fails here rather than
                // deserialising to the wrong type.
                default:
                    throw new InvalidOperationException(string.Format("Unsupported schedule type! [{0}]", Enum.GetName(typeof(ScheduleType), scheduleType)));
            }
        }

        /// <summary>
        /// Serializes a timetable to an equivalent XML representation.
        /// </summary>
        /// <param name="timetable">A reference to a timetable object.</param>
        public static string GetXmlRepresentation(ITimetable timetable)
        {
            // The cast throws InvalidCastException for a timetable that does not implement
            // IXmlSerializable.
            return XmlTools.GetXmlRepresentation((IXmlSerializable)timetable);
        }
    }
}
