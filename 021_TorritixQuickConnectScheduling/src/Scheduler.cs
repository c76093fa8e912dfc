/*
 * Holds one scheduler job per entry in a dictionary keyed by the entry, and passes run, stop and
 * cancel calls on to the given job. Creating a job builds a SchedulerJob with its own Schedule and
 * timer. Deleting a job only removes it from the dictionary and does not stop it, so callers
 * should stop or cancel it first if it must end.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel.Internal;
using NLog;

namespace Torritix.QuickConnect.Scheduling
{
    public class Scheduler : IScheduler
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Keyed by entry equality, so entries with equal Ids map to a single job.
        /// </summary>
        private IDictionary<IScheduleEntry, ISchedulerJob> schedulerJobsDictionary = new Dictionary<IScheduleEntry, ISchedulerJob>();

        /// <summary>
        /// Gets the schedule jobs dictionary.
        /// </summary>
        /// <value>The schedule jobs dictionary.</value>
        private IDictionary<IScheduleEntry, ISchedulerJob> SchedulerJobsDictionary
        {
            get { return schedulerJobsDictionary; }
        }

        public IList<ISchedulerJob> SchedulerJobs
        {
            // Returns a snapshot list; changing it does not affect the scheduler.
            get { return new List<ISchedulerJob>(SchedulerJobsDictionary.Values); }
        }

        public void Run(ISchedulerJob job)
        {
            log.Debug("{");
            // Errors from the job, such as running one that is already active, pass through to the
            // caller.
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
                // Rejects a second job for an entry that is already held, even one with a
                // different timetable.
                if (IsEntryUnderScheduler(scheduleEntry))
                {
                    throw new InvalidOperationException("This schedule entry is already under scheduler!");
                }

                ISchedulerJob job = new SchedulerJob(scheduleEntry, timetable);
                SchedulerJobsDictionary.Add(scheduleEntry, job);

                // The job is returned unstarted; it only fires after Run is called.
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
                // Lookup is by the job's entry, so the job removed is whichever one is stored for
                // that entry.
                if (!IsEntryUnderScheduler(job.ScheduleEntry))
                {
                    throw new InvalidOperationException("This schedule entry is not under scheduler!");
                }
                // Only forgets the job; its schedule, timer and threads keep going unless they
                // were stopped or cancelled first.
                SchedulerJobsDictionary.Remove(job.ScheduleEntry);
            }
            finally
            {
                log.Debug("}");
            }
        }

        public ISchedulerJob GetSchedulerJobByEntry(IScheduleEntry scheduleEntry)
        {
            // Throws rather than returning null for an unknown entry; IsEntryUnderScheduler can be
            // checked first.
            if (!SchedulerJobsDictionary.ContainsKey(scheduleEntry))
            {
                throw new InvalidOperationException("This schedule entry is not under scheduler!");
            }

            ISchedulerJob job = SchedulerJobsDictionary[scheduleEntry];
            return job;
        }

        public bool IsEntryUnderScheduler(IScheduleEntry scheduleEntry)
        {
            return SchedulerJobsDictionary.ContainsKey(scheduleEntry);
        }
    }
}
