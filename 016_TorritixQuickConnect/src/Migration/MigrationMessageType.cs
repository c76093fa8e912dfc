namespace Torritix.QuickConnect.Migration
{
    /// <summary>
    /// Migration message type.
    /// </summary>
    public enum MigrationMessageType
    {
        /// <summary>
        /// The message is just for information.
        /// </summary>
        Information,

        /// <summary>
        /// The message is the warning.
        /// </summary>
        Warning,

        /// <summary>
        /// The message describes the error condition.
        /// </summary>
        Error,
    }
}
