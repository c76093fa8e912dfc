/*
 * Adapts the framework EventLog to IEventLogWriter. Each interface member is implemented
 * explicitly and forwards to the inherited EventLog member of the same name. Callers holding the
 * interface reach the real event log, while the class's own public members stay those of EventLog.
 */
using System.Diagnostics;

namespace Torritix.QuickConnect.EventLogging
{
    /// <summary>
    /// <see cref="System.Diagnostics.EventLog"/> exposed through <see cref="IEventLogWriter"/>.
    /// </summary>
    public class EventLogEx : EventLog, IEventLogWriter
    {
        /// <summary>
        /// Inside an explicit implementation, this.Log binds to the inherited EventLog.Log rather
        /// than back to this interface property, so none of these accessors recurse.
        /// </summary>
        string IEventLogWriter.Log
        {
            get
            {
                return this.Log;
            }
            set
            {
                this.Log = value;
            }
        }

        string IEventLogWriter.MachineName
        {
            get
            {
                return this.MachineName;
            }
            set
            {
                this.MachineName = value;
            }
        }

        string IEventLogWriter.Source
        {
            get
            {
                return this.Source;
            }
            set
            {
                this.Source = value;
            }
        }

        long IEventLogWriter.MaximumKilobytes
        {
            get
            {
                return this.MaximumKilobytes;
            }
            set
            {
                this.MaximumKilobytes = value;
            }
        }

        /// <summary>
        /// Getter only, matching the interface exactly; retention is changed through
        /// ModifyOverflowPolicy.
        /// </summary>
        int IEventLogWriter.MinimumRetentionDays
        {
            get
            {
                return this.MinimumRetentionDays;
            }
        }

        void IEventLogWriter.ModifyOverflowPolicy(OverflowAction overflowAction, int retentionDays)
        {
            this.ModifyOverflowPolicy(overflowAction, retentionDays);
        }

        /// <summary>
        /// The values array is passed on whole, so it fills the base params parameter rather than
        /// becoming one element.
        /// </summary>
        void IEventLogWriter.WriteEvent(EventInstance eventInstance, params object[] values)
        {
            this.WriteEvent(eventInstance, values);
        }
    }
}
