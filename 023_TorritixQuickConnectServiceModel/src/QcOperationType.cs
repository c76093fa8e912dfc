namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    ///   Represents the kind of a Quick Connect operation
    /// </summary>
    public enum QcOperationType
    {
        /// <summary>
        ///   Provision operation
        /// </summary>
        Provision,

        /// <summary>
        ///   Update operation
        /// </summary>
        Update,

        /// <summary>
        ///   Deprovision operation
        /// </summary>
        Deprovision,

        /// <summary>
        ///   Password synchronization operation
        /// </summary>
        PasswordSynchronization
    }
}
