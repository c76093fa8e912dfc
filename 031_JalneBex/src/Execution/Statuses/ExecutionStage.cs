namespace JalneBex.Execution.Statuses
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Possible execution statuses
    /// </summary>
    [DataContract]
    public enum ExecutionStage
    {
        /// <summary>
        /// Started.
        /// </summary>
        [EnumMember]
        Started,

        /// <summary>
        /// import ended.
        /// </summary>
        [EnumMember]
        Initialized,

        /// <summary>
        /// Stopped.
        /// </summary>
        [EnumMember]
        Stopped,

        /// <summary>
        /// Finished.
        /// </summary>
        [EnumMember]
        Finished, 
        /// <summary>
        /// Declared after Finished, so it has the next numeric value; reordering changes serialized
        /// numbers.
        /// </summary>
        [EnumMember]
        InProgress, 
        /// <summary>
        /// Trailing comma is allowed; adding a member after it still keeps the earlier values.
        /// </summary>
        [EnumMember]
        Failed,
    }
}
