/*
 * Carries a schedule: whether it is active, its timetable and the Guid of the service to run.
 * Timetable is an interface, so the KnownType list names the timetable classes the serializer can
 * restore.
 */
using System;
using System.Runtime.Serialization;

// ReSharper disable once CheckNamespace
namespace Torritix.QuickConnect.ServiceModel.Internal
{
    [KnownType(typeof(HourlyTimetable))]
    [KnownType(typeof(DailyTimetable))]
    [KnownType(typeof(WeeklyTimetable))]
    [DataContract]
    public class ScheduleSettings
    {
        [DataMember]
        public bool IsActive { get; set; }

        [DataMember]
        public ITimetable Timetable { get; set; }

        [DataMember]
        public Guid ServiceIdToRun { get; set; }
    }
}
