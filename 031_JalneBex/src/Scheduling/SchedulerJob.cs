/*
 * Binds one schedule entry to a schedule of its own, created from the given timetable, and
 * forwards Run, Stop and Cancel to it. Those calls therefore throw InvalidOperationException in
 * the same states the schedule does. Each instance gets a new Guid when it is created, and
 * equality and hashing use only that Guid.
 */
using System;

using Logger = NLog.Logger;

namespace JalneBex.Scheduling
{
    public class SchedulerJob : ISchedulerJob
    {
        #region Private fields

        private Guid id = Guid.NewGuid();
        private IScheduleEntry scheduleEntry;
        private ISchedule      schedule;
        private static readonly Logger log = NLog.LogManager.GetCurrentClassLogger();
        #endregion
        #region Constructors

        internal SchedulerJob(IScheduleEntry entry, ITimetable timetable)
        {
            this.scheduleEntry = entry;

            this.schedule = new Schedule(timetable);
            // The schedule is new, so this registration cannot trip the duplicate check.
            this.Schedule.Register(entry);
        }

        #endregion

        #region Public properties

        public Guid Id
        {
            get { return this.id; }
        }

        public IScheduleEntry ScheduleEntry
        {
            get
            {
                return this.scheduleEntry;
            }
        }

        public ITimetable Timetable
        {
            get
            {
                return this.schedule.Timetable;
            }
        }

        #endregion

        #region Private properties

        private ISchedule Schedule
        {
            get
            {
                return this.schedule;
            }
        }

        #endregion
        #region Public methods

        public void Run()
        {
            this.Schedule.Run();
        }

        public void Stop()
        {
            this.Schedule.Stop();
        }

        public void Cancel()
        {
            this.Schedule.Cancel();
        }

        #endregion

        #region Object overrides

        public override bool Equals(object obj)
        {
            // A job equals another job with the same Id. Any other object is compared with the
            // Guid itself, so a boxed Guid equal to Id also counts as equal.
            var other = obj as SchedulerJob;
            if (other != null)
            {
                return Id.Equals(other.Id);
            }

            return Id.Equals(obj);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        #endregion 
    }
}
