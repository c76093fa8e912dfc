namespace Torritix.QuickConnect.EventLogging
{
    using System.ComponentModel;
    using System.Configuration.Install;
    using System.Diagnostics;

    /// <summary>
    /// This class can be used to install a specified EventLog programmatically using installutil.exe.
    /// Used by the setup program to install event log with the custom settings.
    /// </summary>
    [RunInstallerAttribute(true)]
    public class QCEventLogInstaller : EventLogInstaller
    {
        /// <summary>
        /// This field contains maximum size of EventLog file.
        /// </summary>
        private readonly long maximumKilobytes;

        /// <summary>
        /// This field contains action will be taken on log file overflow.
        /// </summary>
        private readonly OverflowAction overflowAction;

        /// <summary>
        /// This field contains minimum number of days, for which event log should retain event entries.
        /// </summary>
        private readonly int retentionDays;

        /// <summary>
        /// Initializes a new instance of the <see cref="QCEventLogInstaller"/> class.
        /// </summary>
        public QCEventLogInstaller()
        {
            // Source and Log must match what the service writes with, or events land under a
            // source registered to a different log.
            this.Source = QCEventLog.SourceName;
            this.Log = QCEventLog.LogName;
            this.CategoryCount = QCEventLog.CategoryCount;

            // One file serves messages, categories and parameters, so message ids and category ids
            // must all resolve in that same resource file.
            this.MessageResourceFile = this.CategoryResourceFile =
                this.ParameterResourceFile = QCEventLog.ResourceFile;

            // Settings are copied at construction because the log itself only exists after the
            // base installer has run, so they can be applied only in the commit handler.
            this.maximumKilobytes = QCEventLog.MaximumKilobytes;
            this.overflowAction = QCEventLog.OverflowAction;
            this.retentionDays = QCEventLog.RetentionDays;

            // Size and overflow policy are applied on commit rather than install, when the log
            // created by the base installer already exists.
            this.Committed += new InstallEventHandler(this.QCEventLogInstaller_Committed);
        }

        /// <summary>
        /// This is a callback function which is used to configure settings
        /// on the event log when the installer is committed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">An <see cref="InstallEventArgs"/> that contains the event data.</param>
        private void QCEventLogInstaller_Committed(object sender, InstallEventArgs e)
        {
            EventLog log = new EventLog(this.Log, QCEventLog.MachineName);
            // Setting the size on an EventLog object writes the log's configuration on that
            // machine, not just this instance.
            log.MaximumKilobytes = this.maximumKilobytes;

            // Retention days take effect only when the action is OverwriteOlder; with other
            // actions the value is ignored.
            log.ModifyOverflowPolicy(this.overflowAction, this.retentionDays);
        }
    }
}
