/*
 * Binding-friendly view over AdamConnectionInfoHelper that exposes the port as text and raises
 * change notices. Each setter for server, port, user, password and service account also announces
 * Configured, so bindings such as the connection page's DataReady re-read it. The three security
 * flags write through silently and play no part in Configured.
 */
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using Torritix.QuickConnect.Connectors.AdamConnector;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;

namespace Torritix.QuickConnect.UI.Connectors.AdamConnectorUI
{
    public class AdamWrapper : Notifier
    {
        readonly AdamConnectionInfoHelper _connectionInfo;

        public string Server { get { return this._connectionInfo.Server; } set { this._connectionInfo.Server = value; Notify("Server"); CheckConfigured(); } }
        /// <summary>
        /// The setter uses int.Parse, so text that is not a whole number throws before anything is
        /// stored or announced.
        /// </summary>
        public string Port { get { return this._connectionInfo.Port.ToString(); } set { this._connectionInfo.Port = int.Parse(value); Notify("Port"); CheckConfigured(); } }
        public string User { get { return this._connectionInfo.User; } set { this._connectionInfo.User = value; Notify("User"); CheckConfigured(); } }
        public string Password { get { return this._connectionInfo.Password; } set { this._connectionInfo.Password = value; Notify("Password"); CheckConfigured(); } }
        public bool UseServiceAccount { get { return this._connectionInfo.UseServiceAccount; } set { this._connectionInfo.UseServiceAccount = value; Notify("UseServiceAccount"); CheckConfigured(); } }
        
        public bool SignEncryptLDAP { get { return this._connectionInfo.SignEncryptLDAP; } set { this._connectionInfo.SignEncryptLDAP = value; } }
        public bool EnableSSL { get { return this._connectionInfo.EnableSSL; } set { this._connectionInfo.EnableSSL = value; } }
        public bool EnableSertificateRevocationListChecking { get { return this._connectionInfo.EnableSertificateRevocationListChecking; } set { this._connectionInfo.EnableSertificateRevocationListChecking = value; } }

        public IConnectionParameterCollection ConnectionParameters { get { return this._connectionInfo.ConnectionParameters; } }

        public AdamWrapper(AdamConnectionInfoHelper connectionInfo)
        {
            this._connectionInfo = connectionInfo;
        }

        /// <summary>
        /// This only raises the notice; Configured itself is recomputed on each read.
        /// </summary>
        private void CheckConfigured()
        {
            Notify("Configured");
        }

        public bool Configured
        {
            get
            {
                // Example: Server "srv", Port "389" and User "" give false when UseServiceAccount
                // is false and true when it is true, since a user name is only required without
                // the service account.
                if (string.IsNullOrEmpty(Port) || string.IsNullOrEmpty(Server) || (!UseServiceAccount && string.IsNullOrEmpty(User)))
                    return false;
                else
                    return true;
            }
        }

        
    }
}
