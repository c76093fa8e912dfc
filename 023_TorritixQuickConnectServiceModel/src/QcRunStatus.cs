namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Indicates a run status according to the number of failed operations
    /// </summary>
    public enum QcRunStatus
    {
        /// <summary>
        /// Success status
        /// </summary>
        Success,

        /// <summary>
        /// Status means that there are some failed operations
        /// </summary>
        PartialSuccess,

        /// <summary>
        /// Status means that all operations are failed
        /// </summary>
        Failed
    }
}
