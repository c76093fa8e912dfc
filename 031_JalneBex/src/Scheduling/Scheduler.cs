/*
 * Keeps at most one job per schedule entry; each job owns its own schedule built from the entry
 * and a timetable. CreateSchedulerJob adds a job to the entry-keyed dictionary and
 * DeleteSchedulerJob removes it. Run, Stop and Cancel simply forward to the given job, whether or
 * not it is in the dictionary.
 */
using System;
using System.Collections.Generic;

using Logger = NLog.Logger;

namespace JalneBex.Scheduling
{
    public class Scheduler : IScheduler
    {
        #region Private fields

        private static readonly Logger log = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Keyed by entry, so this scheduler cannot hold two jobs for the same entry.
        /// </summary>
        private IDictionary<IScheduleEntry, ISchedulerJob> schedulerJobsDictionary = new Dictionary<IScheduleEntry, ISchedulerJob>();
        #endregion

        #region Public properties

        private IDictionary<IScheduleEntry, ISchedulerJob> SchedulerJobsDictionary
        {
            get { return this.schedulerJobsDictionary; }
        }

        public IList<ISchedulerJob>                   SchedulerJobs
        {
            get
            {
                // Returns a copy, so changing the list does not add or remove jobs.
                return new List<ISchedulerJob>(this.SchedulerJobsDictionary.Values);
            }
        }
        #endregion

        #region Public methods

        public void Run(ISchedulerJob job)
        {
            log.Debug("{");

            job.Run();

            log.Debug("}");
        }

        public void Stop(ISchedulerJob job)
        {
            log.Debug("{");

            job.Stop();

            log.Debug("}");
        }

        public void Cancel(ISchedulerJob job)
        {
            log.Debug("{");

            job.Cancel();

            log.Debug("}");
        }

        public ISchedulerJob CreateSchedulerJob(IScheduleEntry scheduleEntry, ITimetable timetable)
        {
            log.Debug("{");

            try
            {
                // Checked before the job is built, so a duplicate entry throws before any schedule
                // is created.
                if ( IsEntryUnderScheduler(scheduleEntry) )
                {
                    throw new InvalidOperationException("This schedule entry is already under scheduler!");
                }

                var job = new SchedulerJob(scheduleEntry, timetable);

                this.SchedulerJobsDictionary.Add(scheduleEntry, job);

                return job;
            }
            finally
            {
                log.Debug("}");
            }
        }

        public void DeleteSchedulerJob(ISchedulerJob job)
        {
            log.Debug("{");

            try
            {
                // Looks the job up by its entry, so any job carrying that entry removes the stored
                // one. Removal does not stop or dispose the job's schedule.
                if (!IsEntryUnderScheduler(job.ScheduleEntry))
                {
                    throw new InvalidOperationException("This schedule entry is not under scheduler!");
                }

                this.SchedulerJobsDictionary.Remove(job.ScheduleEntry);
            }
            finally
            {
                log.Debug("}");
            }
        }

        public ISchedulerJob GetSchedulerJobByEntry(IScheduleEntry scheduleEntry)
        {

            // An entry with no job throws InvalidOperationException instead of returning null.
            if (!this.SchedulerJobsDictionary.ContainsKey(scheduleEntry))
            {
                throw new InvalidOperationException("This schedule entry is not under scheduler!");
            }

            var job = this.SchedulerJobsDictionary[scheduleEntry];
            return job;
        }

        public bool IsEntryUnderScheduler(IScheduleEntry scheduleEntry)
        {
            return this.SchedulerJobsDictionary.ContainsKey(scheduleEntry);
        }


        #endregion
    }
}
