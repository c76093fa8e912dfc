namespace JalneBex.QcProjects.Exceptions
{
    using System;

    /// <summary>
    /// This exception means that the database needs to be configured.
    /// </summary>
    public class DbNotConfiguredException : ApplicationException
    {
        /// <summary>
        /// The message is empty; the cause is carried only by the inner exception.
        /// </summary>
        public DbNotConfiguredException(Exception innerException) : base(string.Empty, innerException)
        {
            // Intentionally left empty.
        }

        /// <summary>
        /// Use when no underlying exception exists.
        /// </summary>
        public DbNotConfiguredException(string message) : base(message)
        {
            // Intentionally left empty.
        }
    }
}
