/*
 * Defines the ADSI connector's base exception, an ApplicationException whose three constructors
 * forward their arguments unchanged to the base.
 */
namespace Torritix.QuickConnect.Connectors.AdsiConnector
{
    using System;

    /// <summary>
    /// The base exception for ADSI Connector
    /// </summary>
    public class AdsiConnectorBaseException : ApplicationException
    {
        public AdsiConnectorBaseException()
            : base()
        { }

        public AdsiConnectorBaseException(string msg)
            : base(msg)
        { }

        /// <summary>
        /// Wraps a lower-level failure, keeping it as InnerException.
        /// </summary>
        public AdsiConnectorBaseException(string msg, Exception innerException)
            : base(msg, innerException)
        { }
    }
}
