/*
 * Hosts a connector-specific password sync page inside this tab and checks it before the dialog
 * closes. On Loaded the tab reads its ConnectionData from DataContext, asks LocalConfiguration for
 * the page matching the connector's Id, gives that page the connection parameters and connector
 * proxy, and puts it in contentPasswordSyncPage. Validate reads DataContext again and asks the
 * hosted page to validate only while password sync is enabled on the connection. The converter
 * shows the tab only for connectors that can be password sync targets.
 */
namespace Torritix.QuickConnect.UI.Tabs.ConnectionsTab
{
    using System;
    using System.Windows;
    using System.Windows.Data;

    using Torritix.QuickConnect.UI.DataContexts;
    using Torritix.QuickConnect.UI.UICommon;
    using NLog;

    /// <summary>
    /// Interaction logic for EditPasswordSyncTab.xaml
    /// </summary>
    public partial class EditPasswordSyncTab
    {
        private static Logger _log = NLog.LogManager.GetCurrentClassLogger();
        
        private ConnectionData _data = null;

        public EditPasswordSyncTab()
        {
            this.InitializeComponent();

            this.Loaded += this.EditPasswordSync_Loaded;
        }

        private void EditPasswordSync_Loaded(object sender, RoutedEventArgs e)
        {
            _log.Debug("Loaded event executing...");
            this.InitDataContext();
            
            // Without connector config no page is looked up, so contentPasswordSyncPage keeps its
            // XAML content.
            var connectorInfo = this._data.ConnectorConfig;
            if (connectorInfo != null)
            {
                var control = LocalConfiguration.GetPasswordSyncPageForConnector(connectorInfo.Id);
                // With no page for this connector nothing is hosted, and Validate later finds no
                // ConnectorPage and passes.
                if (control != null)
                {
                    control.ConnectionParameters = this._data.Connection.ConnectionParameters;
                    control.ConnectorProxy = this._data.Connector;
                    this.contentPasswordSyncPage.Content = control;
                }
            }
        }

        public override bool Validate()
        {
            _log.Debug("Validate event executing... _data!=null?{0}; _data.Connection!=null?{1}", _data != null, _data != null && _data.Connection != null);
            // Reading DataContext here lets Validate work from the current data even when Loaded
            // has not run.
            this.InitDataContext();

            if (this._data.Connection.PasswordSyncOptions.IsPasswordSyncEnabled)
            {
                // Content that is not a ConnectorPage, such as nothing hosted, falls through to
                // true.
                var control = this.contentPasswordSyncPage.Content as UnifiedConnectorModel.UI.ConnectorPage;
                if (control != null)
                {
                    return control.Validate();
                }
            }

            return true;
        }

        void InitDataContext()
        {
            this._data = this.DataContext as ConnectionData;
        }
    }

    public class PasswordSyncVisibilityConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is not ConnectionData has no connector config, so the result is
            // Collapsed.
            var connectorInfo = value is ConnectionData ? ((ConnectionData)value).ConnectorConfig : null;
            return connectorInfo != null && connectorInfo.CanBePasswordSyncTarget ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
