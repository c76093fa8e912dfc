using System;

namespace Torritix.QuickConnect.Connectors.AdConnectorBase
{
    /// <summary>
    /// Exception for AD Connector
    /// </summary>
    public class AdConnectorBaseException : ApplicationException
    {
        #region Constructor

        /// <summary>
        /// Parameterless constructor for the AD Exception Class; Message falls back to the text
        /// ApplicationException supplies by default, and InnerException stays null.
        /// </summary>
        public AdConnectorBaseException()
        {
        }
        /// <summary>
        /// Constructor for the AD Exception Class
        /// </summary>
        /// <param name="msg">exception message</param>
        public AdConnectorBaseException(string msg) : base(msg) { }
        /// <summary>
        /// Constructor for the AD Exception Class
        /// </summary>
        /// <param name="msg">exception message</param>
        /// <param name="innerException">inner exception</param>
        public AdConnectorBaseException(string msg,Exception innerException) : base(msg,innerException) { }

        #endregion Constructor
    }
}
