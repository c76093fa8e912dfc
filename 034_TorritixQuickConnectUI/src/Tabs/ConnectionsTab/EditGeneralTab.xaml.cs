/*
 * A page for editing a connection's general settings. When the page loads, it reads the
 * ConnectionData context, wraps the connection's remote access parameters in a
 * RemoteParametersHelper, and shows the connector's name and description. Each property setter
 * calls Notify with the property's name, so bindings pick up the new value. Typing in the password
 * box writes straight into the helper. The test button checks the connection's remote settings and
 * reports the outcome in a message box.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using Torritix.QuickConnect.UI.DataContexts;

namespace Torritix.QuickConnect.UI.Tabs.ConnectionsTab
{
    /// <summary>
    /// Interaction logic for EditGeneralTab.xaml
    /// </summary>
    public partial class EditGeneralTab : AdvancedUserControl
    {
        private string _connectorName;
        private string _description;
        private RemoteParametersHelper _proxyServiceParameters;

        public string ConnectorName
        {
            get
            {
                return _connectorName;
            }
            set
            {
                _connectorName = value;
                this.Notify("ConnectorName");
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
                this.Notify("Description");
            }
        }

        public RemoteParametersHelper ProxyServiceParameters
        {
            get
            {
                return _proxyServiceParameters;
            }
            set
            {
                _proxyServiceParameters = value;
                this.Notify("ProxyServiceParameters");
            }
        }

        public EditGeneralTab()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(EditGeneralTab_Loaded);
        }

        /// <summary>
        /// WPF can raise Loaded more than once, so each time the helper is rebuilt from the
        /// connection's current parameters. If the context is not a ConnectionData, nothing is set
        /// and ProxyServiceParameters keeps its earlier value, which starts as null.
        /// </summary>
        private void EditGeneralTab_Loaded(object sender, RoutedEventArgs e)
        {
            ConnectionData data = this.DataContext as ConnectionData;
            if (data != null)
            {
                ProxyServiceParameters = new RemoteParametersHelper(data.Connection.RemoteAccessParameters);
                var connectorInfo = data.ConnectorConfig;
                // With no connector config, the name and description keep their previous values,
                // which are null on the first load.
                if (connectorInfo != null)
                {
                    ConnectorName = connectorInfo.Name;
                    Description = connectorInfo.Description;
                }
            }
        }

        /// <summary>
        /// A password box has no bindable password: what is typed goes to the remote parameters.
        /// </summary>
        private void pwdPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // ProxyServiceParameters is assigned in the Loaded handler, so this relies on Loaded
            // having found a ConnectionData context before the user types.
            ProxyServiceParameters.RemoteServerPassword = pwdPassword.Password;
        }

        private void btnTestConnection_Click(object sender, RoutedEventArgs e)
        {
            ConnectionData data = this.DataContext as ConnectionData;
            // The check runs against data.Connection, the same connection whose parameters the
            // helper was built from. A null or empty result counts as success, and any other text
            // is shown as the failure details.
            string info = LocalConfiguration.CheckRemoteConnectorSettings(data.Connection);
            if (string.IsNullOrEmpty(info))
            {
                QCMessageBox.Show("You can use the specified settings to access the remote connector.", "Settings are valid", InformationWindowType.Information);
            }
            else
            {
                QCMessageBox.Show(string.Format("Details: {0}", info), "Cannot access the remote connector", InformationWindowType.Error);
            }
        }
    }
}
