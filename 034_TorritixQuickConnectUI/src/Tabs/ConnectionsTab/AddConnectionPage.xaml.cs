/*
 * A wizard page where the user names a connection, picks a connector type and can enter and test
 * remote access settings. Choosing a connector initializes the CreateConnectionDataContext from
 * it, rebuilds the remote parameters helper and builds the connector's own wizard pages, adding an
 * anchor page when allowed. The first of these pages becomes NextPage. The page counts as ready
 * only when a name is typed and a connector is selected.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UI.DataContexts;
using System.Collections.ObjectModel;
using Torritix.QuickConnect.UI.UICommon.Wizard;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using System.Diagnostics;
using System.Windows.Navigation;

namespace Torritix.QuickConnect.UI.Tabs.ConnectionsTab
{
    /// <summary>
    /// Interaction logic for AddConnectionPage.xaml
    /// </summary>
    public partial class AddConnectionPage : WizardPage
    {
        public AddConnectionPage()
        {
            InitializeComponent();
            // With a null list, the connectors come from LocalConfiguration.ConnectorConfigs. The
            // list-taking constructor runs this constructor first and then replaces that list.
            PrepareConnectors(null);
            DataReady = false;
            // LoadSelectedConnectorPages does nothing while DataContext is null, so it runs again
            // once the page has loaded.
            Loaded += new RoutedEventHandler(AddConnectionPage_Loaded);
        }

        private void AddConnectionPage_Loaded(object sender, RoutedEventArgs e)
        {
            LoadSelectedConnectorPages();

            // The helper is rebuilt here as well, so it exists even when no connector is selected
            // and LoadSelectedConnectorPages returned early.
            CreateConnectionDataContext vm = DataContext as CreateConnectionDataContext;
            if (vm != null)
            {
                this.ProxyServiceParameters = new RemoteParametersHelper(vm.Connection.RemoteAccessParameters);
            }
        }


        public AddConnectionPage(List<QcConnectorInfo> connectors) : this()
        {
            PrepareConnectors(connectors);
        }

        private ObservableCollection<QcConnectorInfo> _availableConnectors;
        public ObservableCollection<QcConnectorInfo> AvailableConnectors
        {
            get 
            {
                return _availableConnectors;
            }
            set
            {
                _availableConnectors = value;
                // Raises a change notification so that bindings on this property pick up the new
                // list.
                Notify("AvailableConnectors");
            }
        }

        public RemoteParametersHelper _proxyServiceParameters;

        public RemoteParametersHelper ProxyServiceParameters
        {
            get { return this._proxyServiceParameters; }
            set
            {
                _proxyServiceParameters = value;
                Notify("ProxyServiceParameters");
            }
        }



        /// <summary>
        /// A given list is copied into a new ObservableCollection. With null, whatever
        /// LocalConfiguration.ConnectorConfigs returns is assigned directly.
        /// </summary>
        public void PrepareConnectors(List<QcConnectorInfo> connectors)
        {
            AvailableConnectors = connectors != null ?
                new ObservableCollection<QcConnectorInfo>(connectors) :
                LocalConfiguration.ConnectorConfigs;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            string navigateUri = e.Uri.ToString();
            // Hands the link address to Process.Start, then marks the event handled so that no
            // in-app navigation follows.
            Process.Start(new ProcessStartInfo(navigateUri));
            e.Handled = true;
        }

        private void comboType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LoadSelectedConnectorPages();
        }


        private void LoadSelectedConnectorPages()
        {
            // With no selection or no DataContext yet, no pages are built and NextPage keeps its
            // current value.
            if (comboType.SelectedIndex >= 0 && this.DataContext != null)
            {
                QcConnectorInfo connectorInfo = comboType.SelectedItem as QcConnectorInfo;

                IList<UnifiedConnectorModel.UI.ConnectorPage> pagesToLoad = LocalConfiguration.GetWizardPagesForConnector(connectorInfo.Id);
                CreateConnectionDataContext vm = this.DataContext as CreateConnectionDataContext;
                // InitializeFrom runs before vm.Connection and vm.Connector are read, so the
                // helper and the pages use the state that follows initialization.
                vm.InitializeFrom(connectorInfo);
                this.ProxyServiceParameters = new RemoteParametersHelper(vm.Connection.RemoteAccessParameters);
                // Connectors that allow changing the unique ID get an AnchorPage at the end of the
                // list, which is told whether cascade import is supported.
                if (connectorInfo.CanChangeUniqueID)
                    pagesToLoad.Add(new AnchorPage(vm.Connection, connectorInfo.SupportsCascadeImport));

                // Every page receives the same connection parameters object and connector proxy
                // from the data context.
                foreach (var page in pagesToLoad)
                {
                    page.ConnectionParameters = vm.Connection.ConnectionParameters;
                    page.ConnectorProxy = vm.Connector;
                }

                var configPages = WizardPageFactory.CreatePages(pagesToLoad);
                // Only the first created page is assigned as NextPage.
                NextPage = configPages[0];
            }
        }

        public override bool DataReady
        {
            get
            {
                // Example: with the name "HR" and three connectors, SelectedIndex 1 gives true,
                // while an empty name or SelectedIndex -1 gives false.
                return txtConnectionName.Text.Length > 0 && comboType.Items.Count > 0 && comboType.SelectedIndex >= 0;
            }
        }

        /// <summary>
        /// A password box has no bindable password: what is typed goes to the remote parameters.
        /// </summary>
        private void pwdPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Relies on ProxyServiceParameters having been set already, either on Loaded or on a
            // connector selection.
            ProxyServiceParameters.RemoteServerPassword = pwdPassword.Password;
        }

        private void btnTestConnection_Click(object sender, RoutedEventArgs e)
        {
            CreateConnectionDataContext vm = DataContext as CreateConnectionDataContext;

            string result = LocalConfiguration.CheckRemoteConnectorSettings(vm.Connection);
            // A null or empty result means the remote settings check passed; any other text is
            // shown to the user as the error detail.
            if (string.IsNullOrEmpty(result))
            {
                UnifiedConnectorModel.UI.QCMessageBox.Show("You can use the specified settings to access the remote connector.",
                    "Settings are valid", UnifiedConnectorModel.UI.InformationWindowType.Information);
            }
            else
            {
                UnifiedConnectorModel.UI.QCMessageBox.Show(String.Format("Details: {0}",result),
                    "Cannot access the remote connector", UnifiedConnectorModel.UI.InformationWindowType.Error);
            }
        }
    }
}
