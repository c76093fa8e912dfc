/*
 * The base schedule entry, identified by a Guid; its default Execute only logs and sleeps for 10
 * ms, and subclasses override it.
 */
using System;
using System.Threading;
using NLog;

namespace Torritix.QuickConnect.Scheduling
{
    public class ScheduleEntry : IScheduleEntry
    {
        protected static readonly Logger log = LogManager.GetCurrentClassLogger();
        private Guid id;
        public ScheduleEntry(Guid id)
        {
            this.id = id;
        }

        public Guid Id
        {
            get { return id; }
        }

        public virtual void Execute()
        {
            log.Debug("Execute ScheduleEntry operations!");

            Thread.Sleep(10);
        }

        /// <summary>
        /// Equality and hashing use only the Id, so the Schedule and Scheduler dictionaries treat
        /// two entries with the same Id as one key.
        /// </summary>
        public override bool Equals(object obj)
        {
            ScheduleEntry other = obj as ScheduleEntry;
            if (other != null)
                return other.Id.Equals(this.Id);

            return false;
        }

        public override int GetHashCode()
        {
            return id.GetHashCode();
        }
    }
}
