namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    ///   Represents an execution status for a workflow run or a mapping run
    /// </summary>
    public enum QcExecutionStatus
    {
        /// <summary>
        ///   Status, which indicates that an execution is in progress
        /// </summary>
        InProgress,
        /// <summary>
        /// Status of a run that has done its work but holds its changes until they are committed.
        /// </summary>
        ReadyToCommitChanges,
        /// <summary>
        /// Status of a run that has completed; no further progress is reported for it.
        /// </summary>
        Finished,
    }
}
