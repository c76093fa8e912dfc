using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Torritix.QuickConnect.UI.Tabs.ConnectionsTab;
using Torritix.QuickConnect.UI.Tabs.ConnectionsTab.ViewModels;
using Torritix.QuickConnect.UI.Tabs.FindUserTab.ViewModels;
using Torritix.QuickConnect.UI.Tabs.HomeTab.ViewModels;
using Torritix.QuickConnect.UI.Tabs.MappingTab;
using Torritix.QuickConnect.UI.Tabs.MappingTab.ViewModels;
using Torritix.QuickConnect.UI.Tabs.PasswordSyncTab;
using Torritix.QuickConnect.UI.Tabs.PasswordSyncTab.ViewModels;
using Torritix.QuickConnect.UI.Tabs.SyncHistoryTab;
using Torritix.QuickConnect.UI.Tabs.SyncHistoryTab.ViewModels;
using Torritix.QuickConnect.UI.Tabs.WorkflowsTab;
using Torritix.QuickConnect.UI.Tabs.WorkflowsTab.ViewModels;
using Torritix.QuickConnect.UI.ToolsAndSettingsMenu;
using Torritix.QuickConnect.UI.ToolsAndSettingsMenu.ViewModels;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.UI.ViewModels;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI
{
    /// <summary>
    /// The main window: the list of tabs, the page of the selected tab, and the tools, settings
    /// and help commands. Built after the service clients are initialized.
    /// </summary>
    public class MainWindowViewModel : Notifier
    {
        private readonly ObservableCollection<MainListItemPagesPresenter> _tabs = new ObservableCollection<MainListItemPagesPresenter>();
        private MainListItemPagesPresenter _selectedTab;
        private ICommand _mailConfigurationsCommand;
        private ICommand _serviceConfigurationCommand;
        private ICommand _licenseCommand;
        private ICommand _aboutCommand;

        public MainWindowViewModel()
        {
            _tabs.Add(new MainListItemPagesPresenter("Home", new Tabs.HomeTab.HomeTab(), new HomeTabViewModel()));
            _tabs.Add(new MainListItemPagesPresenter("Connections", new ConnectionsTab(), new ConnectionsTabViewModel()));
            _tabs.Add(new MainListItemPagesPresenter("Mapping", new MappingTab(), new MappingTabViewModel()));
            _tabs.Add(new MainListItemPagesPresenter("Workflows", new WorkflowsTab(), new WorkflowsTabViewModel()));
            _tabs.Add(new MainListItemPagesPresenter("Password Sync", new PasswordSyncTab(), new PasswordSyncTabViewModel()));
            _tabs.Add(new MainListItemPagesPresenter("Sync History", new SyncHistoryTab(), new SyncHistoryTabViewModel()));
            _tabs.Add(new MainListItemPagesPresenter("Find User", new Tabs.FindUserTab.FindUserTab(), new FindUserTabViewModel()));
            SelectedTab = _tabs[0];
        }

        public ObservableCollection<MainListItemPagesPresenter> Tabs
        {
            get { return _tabs; }
        }

        public MainListItemPagesPresenter SelectedTab
        {
            get { return _selectedTab; }
            set
            {
                _selectedTab = value;
                NavigationHost.Current = value;
                Notify("SelectedTab");
            }
        }

        public ICommand MailConfigurationsCommand
        {
            get
            {
                return _mailConfigurationsCommand ?? (_mailConfigurationsCommand = new DelegateCommand<object>(
                    o => CommonDialog.ShowDialog(new MailConfigurationsDialog(), new MailConfigurationsDialogViewModel())));
            }
        }

        public ICommand ServiceConfigurationCommand
        {
            get
            {
                return _serviceConfigurationCommand ?? (_serviceConfigurationCommand = new DelegateCommand<object>(
                    o => CommonDialog.ShowDialog(new ServiceConfigurationDialog(), new DiagnosticsLoggingDialogViewModel())));
            }
        }

        /// <summary>
        /// Shows the licence state of each connection as the service reports it.
        /// </summary>
        public ICommand LicenseCommand
        {
            get
            {
                return _licenseCommand ?? (_licenseCommand = new DelegateCommand<object>(
                    o => CommonDialog.ShowDialog(new LicenseDialog(), LocalConfiguration.QcServiceClient.GetLicenseInformation().ToList())));
            }
        }

        public ICommand AboutCommand
        {
            get
            {
                return _aboutCommand ?? (_aboutCommand = new DelegateCommand<object>(o => CommonDialog.ShowDialog(new AboutDialog())));
            }
        }

        /// <summary>
        /// Stops monitoring and closes the service clients, then ends the program (the application
        /// shuts down explicitly).
        /// </summary>
        public void OnApplicationClose(object sender, CancelEventArgs e)
        {
            LocalConfiguration.StopMonitoring();
            LocalConfiguration.Close();
            System.Windows.Application.Current.Shutdown();
        }
    }
}
