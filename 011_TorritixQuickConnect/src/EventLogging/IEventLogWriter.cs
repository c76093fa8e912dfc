namespace Torritix.QuickConnect.EventLogging
{
    using System.ComponentModel;
    using System.Diagnostics;

    /// <summary>
    /// This interface describes the logging class which is used to write application events into the event logs.
    /// </summary>
    public interface IEventLogWriter
    {
        /// <summary>
        /// Gets or sets the log type.
        /// </summary>
        string Log
        {
            // Log, MachineName and Source together pick the target log; Source must already be
            // registered for that log before WriteEvent is called.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the machine name.
        /// </summary>
        string MachineName
        {
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets the event source name.
        /// </summary>
        string Source
        {
            // A source maps to exactly one log on a machine, so changing Source alone can send
            // events to another log.
            get;
            set;
        }

        /// <summary>
        /// The maximum size log file can grow, in Kilobytes.
        /// Set to 0 to use default system values (512 KB for most systems).
        /// </summary>
        [DefaultValue((long)512)]
        long MaximumKilobytes { get; set; }

        /// <summary>
        /// Gets minimum number of days, for which event log should retain event entries.
        /// </summary>
        int MinimumRetentionDays { get; }

        /// <summary>
        /// Modifies overflow log policy value.
        /// </summary>
        /// <param name="overflowAction">
        /// The overflow action value.
        /// specifies the action taken when the event log reaches its maximum size. Must be one of the <see cref="OverflowAction"/> values.
        /// </param>
        /// <param name="retentionDays">
        /// The retention days value.
        /// specifies the minimum time that each log entry will remain in the log, in days. Note that this parameter is only used
        /// if the overflowAction parameter is set to <see cref="OverflowAction.OverwriteOlder"/>.
        /// </param>
        void ModifyOverflowPolicy(OverflowAction overflowAction, int retentionDays);

        /// <summary>
        /// Writes event with specified parameters.
        /// </summary>
        /// <param name="eventInstance">The event instance.</param>
        /// <param name="values">The values.</param>
        void WriteEvent(EventInstance eventInstance, params object[] values);
    }
}
