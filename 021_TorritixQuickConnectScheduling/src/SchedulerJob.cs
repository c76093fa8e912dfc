/*
 * Pairs one entry with a private Schedule built from the given timetable and registered with that
 * entry alone, and passes Run, Stop and Cancel on to it, so each job times its entry
 * independently.
 */
using System;
using Torritix.QuickConnect.ServiceModel.Internal;
using NLog;

namespace Torritix.QuickConnect.Scheduling
{
    public class SchedulerJob : ISchedulerJob
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// New for each job, so two jobs for equal entries still differ; Equals and GetHashCode use
        /// only this Id.
        /// </summary>
        private Guid id = Guid.NewGuid();
        private IScheduleEntry scheduleEntry;
        private ISchedule schedule;

        private ISchedule Schedule
        {
            get { return schedule; }
        }

        /// <summary>
        /// Internal, so code outside this assembly gets jobs from Scheduler.CreateSchedulerJob.
        /// </summary>
        internal SchedulerJob(IScheduleEntry entry, ITimetable timetable)
        {
            scheduleEntry = entry;
            schedule = new Schedule(timetable);
            schedule.Register(entry);
        }


        public Guid Id
        {
            get { return id; }
        }

        public IScheduleEntry ScheduleEntry
        {
            get { return scheduleEntry; }
        }

        public ITimetable Timetable
        {
            get { return schedule.Timetable; }
        }

        public void Run()
        {
            Schedule.Run();
        }

        public void Stop()
        {
            Schedule.Stop();
        }

        public void Cancel()
        {
            Schedule.Cancel();
        }

        public override bool Equals(object obj)
        {
            SchedulerJob other = obj as SchedulerJob;
            if (other != null)
                return other.Id.Equals(this.Id);

            return false;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

    }
}
