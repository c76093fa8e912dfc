/*
 * Holds the scheduling state shared by the configuration classes: an active flag, a timetable and
 * the id of the service to run.
 */
using System;
using JalneBex.Scheduling.Timetables;
using System.Runtime.Serialization;

namespace JalneBex.Scheduling
{
    /// <summary>
    /// Timetable is an interface, so these concrete types must be listed for the serializer to
    /// round-trip it.
    /// </summary>
    [DataContract]
    [KnownType(typeof(DailyTimetable))]
    [KnownType(typeof(WeeklyTimetable))]
    [KnownType(typeof(HourlyTimetable))]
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
