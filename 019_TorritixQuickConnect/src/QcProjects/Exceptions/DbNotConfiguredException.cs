/*
 * Exception for a database that has no replication configuration at all, built either around a
 * causing exception or from a message.
 */
using System;
using System.Security.Permissions;

namespace Torritix.QuickConnect.QcProjects.Exceptions
{
    /// <summary>
    /// Database not configured at all for replication
    /// </summary>
    public class DbNotConfiguredException : ApplicationException
    {
        /// <summary>
        /// The message is empty, so any detail comes from the inner exception.
        /// </summary>
        public DbNotConfiguredException(Exception innerException) : 
            base(string.Empty, innerException)
        { }

        public DbNotConfiguredException(string message)
            : base(message)
        { }
    }
}
