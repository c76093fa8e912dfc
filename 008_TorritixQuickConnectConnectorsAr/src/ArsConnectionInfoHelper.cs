namespace Torritix.QuickConnect.Connectors.ArsConnector
{
    using System;
    using System.Xml;

    using Torritix.QuickConnect.UnifiedConnectorModel;

    /// <summary>
    /// Represents ARS connection information.
    /// </summary>
    public class ARSConnectionInfoHelper
    {
        #region : Private Members :

        private readonly IConnectionParameterCollection connectionParameters;

        // default parameter values
        private static string serverDefault = string.Empty;
        /// <summary>
        /// Defaults fill any parameter missing from the collection, so the property getters below
        /// find every key they index.
        /// </summary>
        private static string serverReplicationGroupNameDefault = string.Empty;
        private static string serverTypeDefault = ARSServerType.ServerAddress.ToString();
        private static string userDefault = string.Empty;
        private static string passwordDefault = string.Empty;
        /// <summary>
        /// Stored in XML boolean form ("true"), which bool.Parse in UseServiceAccount also accepts.
        /// </summary>
        private static string useServiceAccountDefault = XmlConvert.ToString(true);

        #endregion

        #region :  Constructors :

        /// <summary>
        /// Initializes a new instance of the <see cref="ARSConnectionInfoHelper"/> class.
        /// </summary>
        /// <param name="connectionParameters">A <see cref="IConnectionParameterCollection"/> object
        /// that contains all connection-specific parameters. Missing parameters are added with their default values.</param>
        public ARSConnectionInfoHelper(IConnectionParameterCollection connectionParameters)
        {
            this.connectionParameters = connectionParameters;

            // Parameters already present keep their values; only missing keys are added.
            if (!connectionParameters.Contains("server"))
                connectionParameters.Add("server", serverDefault);
            if (!connectionParameters.Contains("user"))
                connectionParameters.Add("user", userDefault);
            if (!connectionParameters.Contains("password"))
                connectionParameters.Add("password", passwordDefault, true);
            if (!connectionParameters.Contains("use-service-account"))
                connectionParameters.Add("use-service-account", useServiceAccountDefault);

            if (!connectionParameters.Contains("serverReplicationGroupName"))
                connectionParameters.Add("serverReplicationGroupName", serverReplicationGroupNameDefault);
            if (!connectionParameters.Contains("serverType"))
                connectionParameters.Add("serverType", serverTypeDefault);
        }

        #endregion

        /// <summary>
        /// Represents static access to known ARS-specific parameters.
        /// </summary>
        public static class ARSParameters
        {
            /// <summary>
            /// Represents the server name and optionally the distinguished name of the root to or from which
            /// the change is to be applied or retrieved, respectively.
            /// Example: Server\OU=group,DC=somedomain,DC=net
            /// </summary>
            public const string Server = "server";

            /// <summary>
            /// Represents the replication group to or from which the change is to be applied or retrieved,
            /// respectively.
            /// </summary>
            public const string ServerReplicationGroupName = "serverReplicationGroupName";

            /// <summary>
            /// Represents the type of server to connect to: Address (ip or name) or AD Group Name (=AD replication group).
            /// </summary>
            public const string ServerType = "serverType";

            /// <summary>
            /// Represents the password if this active-sync is to authenticate with the remote directory
            /// service.
            /// </summary>
            public const string Password = "password";

            /// <summary>
            /// Represents the user name if this active-sync is to authenticate with the remote
            /// directoryservice.
            /// Example: domain\administrator
            /// </summary>
            public const string User = "user";

            /// <summary>
            /// Represents whether Service account will be used to communicate to the remote directory service.
            /// </summary>
            public const string UseServiceAccount = "use-service-account";
        }

        /// <summary>
        /// Gets or sets the server name for importing or exporting the change.
        /// </summary>
        public string Server
        {
            get { return connectionParameters[ARSParameters.Server].Value; }
            set { connectionParameters[ARSParameters.Server].Value = value; }
        }

        /// <summary>
        /// Gets or sets the AD replication group to import changes from
        /// </summary>
        public string ServerReplicationGroupName
        {
            get { return connectionParameters[ARSParameters.ServerReplicationGroupName].Value; }
            set { connectionParameters[ARSParameters.ServerReplicationGroupName].Value = value; }
        }

        /// <summary>
        /// Get or sets the server type method used to connect - Address or AD replication group
        /// </summary>
        public ARSServerType ServerType
        {
            get
            {
                // Throws if the stored text is not an ARSServerType member name; the default is
                // always a valid name.
                return
                    (ARSServerType)Enum.Parse(typeof(ARSServerType), connectionParameters[ARSParameters.ServerType].Value);
            }

            set { connectionParameters[ARSParameters.ServerType].Value = value.ToString(); }
        }

        /// <summary>
        /// Gets or sets the user account used to import or export the change.
        /// </summary>
        public string User
        {
            get { return connectionParameters[ARSParameters.User].Value; }
            set { connectionParameters[ARSParameters.User].Value = value; }
        }

        /// <summary>
        /// Gets or sets the password for the user account used to import or export the change.
        /// </summary>
        public string Password
        {
            get { return connectionParameters[ARSParameters.Password].Value; }
            set { connectionParameters[ARSParameters.Password].Value = value; }
        }

        /// <summary>
        /// Gets whether service account will be used for the connection or not.
        /// </summary>
        public bool UseServiceAccount
        {
            // Throws FormatException unless the stored text is "true" or "false" in any case.
            get { return bool.Parse(connectionParameters[ARSParameters.UseServiceAccount].Value); }
            // Writes "True" or "False", which bool.Parse reads back.
            set { connectionParameters[ARSParameters.UseServiceAccount].Value = value.ToString(); }
        }

        /// <summary>
        /// Gets the connection parameters collection from <see cref="ARSConnectionInfoHelper"/>.
        /// </summary>
        public IConnectionParameterCollection ConnectionParameters
        {
            get { return connectionParameters; }
        }
    }
}
