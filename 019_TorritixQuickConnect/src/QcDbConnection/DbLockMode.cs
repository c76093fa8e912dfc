using System.Data.SqlClient;

namespace Torritix.QuickConnect.QcDbConnection
{
    /// <summary>
    /// The enumerate defines DB lock mode.
    /// </summary>
    public enum DbLockMode
    {
        /// <summary>
        /// Shared is given the value zero, so it is the default for an unset field.
        /// </summary>
        Shared = 0,
        Exclusive,
        Update,
        IntentExclusive,
        IntentShared,
        /// <summary>
        /// Shared lock that is not waited for: taken with a zero timeout, so a conflicting lock fails at once.
        /// </summary>
        SharedNoWait
    }

    /// <summary>
    /// The enumerate defines DB lock owner.
    /// </summary>
    public enum DbLockOwner
    {
        /// <summary>
        /// Session is given the value zero, so it is the default owner.
        /// </summary>
        Session = 0,
        Transaction
    }
}
