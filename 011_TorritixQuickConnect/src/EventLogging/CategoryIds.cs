namespace Torritix.QuickConnect.EventLogging
{
    /// <summary>
    /// This enum contains category IDs for the event log writer.
    /// </summary>
    public enum CategoryIds
    {
        /// <summary>
        /// This field is the id of the general event category.
        /// </summary>
        General = 1,

        /// <summary>
        /// This field is a category id for workflow and mapping run groups.
        /// </summary>
        /// <remarks>
        /// Actual message ids include workflow and mapping run ids.
        /// </remarks>
        Run = 2,

        /// <summary>
        /// Name the service's callers use for the general category.
        /// </summary>
        Application = General,

        /// <summary>
        /// Name the service's callers use for the run category.
        /// </summary>
        Ui = Run,

        /// <summary>
        /// Password capture and synchronization events of the capture agent.
        /// </summary>
        PasswordSyncManagement = 3,

        /// <summary>
        /// Start and stop events of the capture agent service.
        /// </summary>
        CaptureAgentService = 4,
    }
}
