/*
 * A schedule entry identified by a Guid. Equals and GetHashCode use only the id, so a derived
 * entry equals any ScheduleEntry that has the same id, whatever its other state. The base Execute
 * only logs and sleeps for 10 ms.
 */
using System;
using System.Xml.Serialization;
using System.Threading;
using NLog;

namespace JalneBex.Scheduling
{
    public class ScheduleEntry : IScheduleEntry
    {
        protected static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        Guid id;

        public ScheduleEntry(Guid id)
        {
            this.id = id;
        }

        public Guid Id
        {
            get
            {
                return id;
            }

        }

        public virtual void Execute()
        {
            log.Debug("Execute ScheduleEntry operations!");
            Thread.Sleep(10);
        }

        public override bool Equals(object obj)
        {
            ScheduleEntry op = obj as ScheduleEntry;
            if (op == null)
            {
                return false;
            }
            return op.Id.Equals(this.Id);
        }

        public override int GetHashCode()
        {
            return id.GetHashCode();
        }
    }
}
