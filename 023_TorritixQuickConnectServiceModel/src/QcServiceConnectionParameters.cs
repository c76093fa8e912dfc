using System;
using System.Security;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Provides a common structure for parameters needed to configure connections to Quick Connect.
    /// </summary>
    public class QcServiceConnectionParameters
    {
        /// <summary>
        /// Get the server name specified for this connection.
        /// </summary>
        public String ServerName
        {
            // The setters are private, so an instance made with the default constructor keeps
            // every property null.
            get;
            private set;
        }

        /// <summary>
        /// Get the server port specified for this connection.
        /// </summary>
        public Int32? Port
        {
            get;
            private set;
        }

        /// <summary>
        /// Get the UPN of the user being used for this connection.
        /// </summary>
        public String Upn
        {
            get;
            private set;
        }

        /// <summary>
        /// Get the user name specified for this connection.
        /// </summary>
        public String UserName
        {
            get;
            private set;
        }

        /// <summary>
        /// Get the user's password for this connection.
        /// </summary>
        public SecureString UserPassword
        {
            get;
            private set;
        }

        /// <summary>
        /// Get the name of the connection.
        /// </summary>
        public String ConnectionName
        {
            get;
            private set;
        }

        /// <summary>
        /// Construct a QcServiceConnectionParameters object with default values.
        /// </summary>
        public QcServiceConnectionParameters()
        {
        }

        public QcServiceConnectionParameters(String serverName)
            : this(serverName, null, null, null, null, null)
        {
        }

        public QcServiceConnectionParameters(String serverName, Int32? port)
            : this(serverName, port, null, null, null, null)
        {
        }

        /// <summary>
        /// Construct a QcServiceConnectionParameters object with the provided parameters.
        /// </summary>
        public QcServiceConnectionParameters(String serverName, Int32? port, String upn, String userName, SecureString userPassword, String connectionName)
        {
            // Every argument is stored as given; null values, a null port and a null password are
            // all accepted.
            this.ServerName = serverName;
            this.Port = port;
            this.Upn = upn;
            this.UserName = userName;
            // The SecureString is stored by reference, so disposing it elsewhere also affects this
            // object.
            this.UserPassword = userPassword;
            this.ConnectionName = connectionName;
        }
    }
}
