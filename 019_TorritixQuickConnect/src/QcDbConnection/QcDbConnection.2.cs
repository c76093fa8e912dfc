using System.Data.SqlClient;
using Torritix.QuickConnect.Common.Log;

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
        IntentShared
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
