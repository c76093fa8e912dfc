/*
 * Presents the remote-connector settings stored in a string-keyed connection parameter collection
 * as typed properties. The constructor adds any of the six keys that are missing, with defaults,
 * so every getter afterwards finds its key; existing values are left as they are. Booleans are
 * stored as text and parsed on each read. None of the setters raises a change notification.
 */
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using System;
using System.Linq;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.UI.Tabs.ConnectionsTab
{
    public class RemoteParametersHelper : ViewModelBase
    {
        /// <summary>
        /// The port is kept as text, like every parameter value here, and is written only when the
        /// key is absent.
        /// </summary>
        private const string DefaultRemoteConnectorPort = "8080";
        private readonly IConnectionParameterCollection connectionParameters;

        public RemoteParametersHelper(IConnectionParameterCollection connectionParameters)
        {
            this.connectionParameters = connectionParameters;

            // The defaults describe a setup that does not use the remote connector, uses the
            // service account, and has an empty server, login and password.
            if (!connectionParameters.Contains("useRemotedConnector"))
            {
                this.connectionParameters.Add("useRemotedConnector", "False");
            }
            if (!connectionParameters.Contains("remotedServer"))
            {
                this.connectionParameters.Add("remotedServer", "");
            }
            if (!connectionParameters.Contains("remotedServerPort"))
            {
                this.connectionParameters.Add("remotedServerPort", DefaultRemoteConnectorPort);
            }
            if (!connectionParameters.Contains("useServiceAccountForRemotedConnector"))
            {
                this.connectionParameters.Add("useServiceAccountForRemotedConnector", "True");
            }
            if (!connectionParameters.Contains("remotedServerLogin"))
            {
                this.connectionParameters.Add("remotedServerLogin", "");
            }
            if (!connectionParameters.Contains("remotedServerPassword"))
            {
                // The password default is the only one added with a third argument, set to true.
                this.connectionParameters.Add("remotedServerPassword", "", true);
            }
        }

        public bool UseRemoteConnector
        {
            get
            {
                // bool.ToString writes "True" or "False", which Boolean.Parse reads back ignoring
                // case. Any other stored text makes this getter throw FormatException.
                return Boolean.Parse(connectionParameters["useRemotedConnector"].Value);
            }
            set
            {
                connectionParameters["useRemotedConnector"].Value = value.ToString();
            }
        }

        public string RemoteServer
        {
            get
            {
                return connectionParameters["remotedServer"].Value;
            }
            set
            {
                connectionParameters["remotedServer"].Value = value;
            }
        }

        public string RemoteServerPort
        {
            get
            {
                // No numeric check happens here; the text is stored and returned as given.
                return connectionParameters["remotedServerPort"].Value;
            }
            set
            {
                connectionParameters["remotedServerPort"].Value = value;
            }
        }

        public bool UseServiceAccountForRemoteConnector
        {
            get
            {
                return Boolean.Parse(connectionParameters["useServiceAccountForRemotedConnector"].Value);
            }
            set
            {
                connectionParameters["useServiceAccountForRemotedConnector"].Value = value.ToString();
            }
        }


        /// <summary>
        /// Inverse view of the same key as UseServiceAccountForRemoteConnector. Setting this to
        /// true stores "False", so the two always read as opposites.
        /// </summary>
        public bool NotUseServiceAccountForRemoteConnector
        {
            get
            {
                return !Boolean.Parse(connectionParameters["useServiceAccountForRemotedConnector"].Value);
            }
            set
            {
                connectionParameters["useServiceAccountForRemotedConnector"].Value = (!value).ToString();
            }
        }

        public string RemoteServerLogin
        {
            get
            {
                return connectionParameters["remotedServerLogin"].Value;
            }
            set
            {
                connectionParameters["remotedServerLogin"].Value = value;
            }
        }
        
        public string RemoteServerPassword
        {
            get
            {
                return connectionParameters["remotedServerPassword"].Value;
            }
            set
            {
                connectionParameters["remotedServerPassword"].Value = value;
            }
        }
    }
}
