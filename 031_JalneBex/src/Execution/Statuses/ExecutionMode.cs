namespace JalneBex.Execution.Statuses
{
    /// <summary>
    /// Possible execution statuses
    /// </summary>
    public enum ExecutionMode
    {
        /// <summary>
        /// Currently execution goes in test mode.
        /// </summary>
        TestMode,

        /// <summary>
        /// Currently execution goes in production mode.
        /// </summary>
        ApplyChanges,

        /// <summary>
        /// Backward compatibility.
        /// </summary>
        Full
    }
}
