using Torritix.QuickConnect.UI.BasicControls.ViewModels;

namespace Torritix.QuickConnect.UI.Tabs.ConnectionsTab
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Torritix.QuickConnect.UI;
    using Torritix.QuickConnect.UI.Tabs.ConnectionsTab.ViewModels;
    using UICommon;
    using UICommon.MVVMCommon;
    
    /// <summary>
    /// Interaction logic for ConnectionEditPage.xaml
    /// </summary>
    public partial class ConnectionEditPage : IUpdateEditDialogFunctions
    {
        private DataContexts.ConnectionData _connectionData;

        private string _currentConnection = string.Empty;

        internal ConnectionEditPage(DataContexts.ConnectionData connectionData, PagesToOpen pageToOpen)
        {
            // The data context is set before InitializeComponent so that bindings in the child
            // tabs resolve against this connection from the start.
            DataContext = _connectionData = connectionData;

            InitializeComponent();
            // The enum value is used directly as the tab index, so PagesToOpen members must stay
            // in the same order as the first TabItems in the XAML: general, connection
            // information, then scope.
            tabEditConnection.SelectedIndex = (int) pageToOpen;
        }

        public string GetHeaderText()
        {
            return _connectionData.Connection.Name;
        }

        public string GetTitleText()
        {
            return "Connection Properties"; 
        }

        public DependencyObject GetContent()
        {
            return this;
        }

        public string GetTemplateName()
        {
            return null;
        }

        public object GetDataContext()
        {
            return _connectionData;
        }

        public void SaveData()
        {
            // The XML snapshot is the baseline for DataIsChanged; until SaveData runs it is empty,
            // so any connection with non-empty XML counts as changed.
            _currentConnection = _connectionData.Connection.XmlRepresentation;
        }

        public bool DataIsChanged()
        {
            return _currentConnection != _connectionData.Connection.XmlRepresentation;
        }

        public bool IsDataReady()
        {
            return true;
        }

        public void ApplyDataChange()
        {
            LocalConfiguration.Connections.SetItemData(_connectionData.Connection, true);
            // The baseline is taken again after storing, so the same edits are not reported as
            // changed a second time.
            SaveData();
        }

        /// <summary>
        /// Validate user input before closing dialog.
        /// </summary>
        /// <returns>True if data to be saved</returns>
        public bool ValidateData()
        {
            bool canSave = true;

            // The scope tab pushes its edits into the connection first, so the anchor check below
            // sees the current scope.
            scopeControl.ApplyDataChange();

            var connectorInfo = _connectionData.ConnectorConfig;
            if (connectorInfo != null && connectorInfo.CanChangeUniqueID)
            {
                // The anchor page writes the attributes typed on it to the connection only in its
                // Validate, so it runs before the check below reads them.
                var pages = infoControl.PagesToShow;
                if (pages != null && !pages.OfType<AnchorPage>().All(page => page.Validate()))
                    return false;

                // The anchor is validated only when the connector allows its unique ID to be
                // changed; otherwise this step is skipped and saving depends only on the password
                // sync tab.
                var result = ConfigurationManagers.ConfigurationValidator.ValidateConnection(_connectionData.Connection, ConfigurationManagers.ValidationOptions.ValidateAnchor);
                if (result.Key == false)
                {
                    UnifiedConnectorModel.UI.QCMessageBox.Show(result.Value, "Connector options validation failed");
                }

                canSave = result.Key;
            }

            // Password sync validation runs only after the anchor check passes, so the user sees
            // at most one failure message at a time.
            if (canSave)
                canSave = pwdEditControl.Validate();

            return canSave;
        }


        private ICommand _copyConnectionIdCommand;
        public ICommand CopyConnectionIdCommand
        {
            get
            {
                if (_copyConnectionIdCommand == null)
                {
                    // The command is created lazily on first access and reused after that; its
                    // parameter is ignored.
                    _copyConnectionIdCommand = new DelegateCommand<object>(item => CopyConnectionIdCommandExecuted());
                }
                return _copyConnectionIdCommand;
            }
        }

        void CopyConnectionIdCommandExecuted()
        {
            Clipboard.SetText(_connectionData.Connection.Id.ToString(), System.Windows.TextDataFormat.Text);
        }
    }
}
