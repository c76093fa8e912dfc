using System.Collections.Generic;
using System.Windows.Controls;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.ConfigurationManagers;
using Torritix.QuickConnect.UI.DataContexts;
using Torritix.QuickConnect.UI.Tabs.ConnectionsTab;
using Torritix.QuickConnect.UI.UICommon.Wizard;

namespace Torritix.QuickConnect.UI.BasicControls
{
    /// <summary>
    /// First page of choosing a connection: take one of the offered connections, or go on to
    /// create a new one of an offered connector.
    /// </summary>
    public class ConnectionSelectionPage : WizardPage
    {
        private readonly RadioButton _useExisting = new RadioButton { Content = "Use an existing connection", IsChecked = true };
        private readonly RadioButton _createNew = new RadioButton { Content = "Create a new connection" };
        private readonly ListBox _connections = new ListBox { DisplayMemberPath = "Name" };
        private readonly AddConnectionPage _addConnectionPage;

        public ConnectionSelectionPage(List<Connection> connections, List<QcConnectorInfo> connectors)
        {
            PageTitle = "Select Connection";
            _connections.ItemsSource = connections;
            _addConnectionPage = new AddConnectionPage(connectors);

            var panel = new DockPanel();
            DockPanel.SetDock(_useExisting, Dock.Top);
            DockPanel.SetDock(_createNew, Dock.Bottom);
            panel.Children.Add(_useExisting);
            panel.Children.Add(_createNew);
            panel.Children.Add(_connections);
            Content = panel;

            _useExisting.Checked += (s, e) => NextPage = null;
            _createNew.Checked += (s, e) => NextPage = _addConnectionPage;
            _connections.SelectionChanged += (s, e) => _useExisting.IsChecked = true;
        }

        /// <summary>
        /// Taking an existing connection needs one selected; it becomes the wizard's connection.
        /// </summary>
        public override bool Validate()
        {
            if (_createNew.IsChecked == true)
            {
                return true;
            }

            var connection = _connections.SelectedItem as Connection;
            var context = DataContext as CreateConnectionDataContext;
            if (connection == null || context == null)
            {
                ConfigurationValidator.ShowUnfilledWarning();
                return false;
            }

            context.Connection = connection;
            return true;
        }
    }
}
