/*
 * Manages the list of outgoing mail profiles held in LocalConfiguration.MailConfigurations through
 * three lazily created commands. Add and edit share one path: a clone of the chosen profile is
 * edited in an AddEditMailConfigDialog and written back only when that dialog returns true. Delete
 * asks for confirmation first. After each change the collection's default view is refreshed so
 * that bound lists show it.
 */
using System.Windows.Data;
using System.Windows.Input;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.Tabs.WorkflowsTab;
using Torritix.QuickConnect.UI.Tabs.WorkflowsTab.ViewModels;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using NLog;
using Torritix.QuickConnect.ServiceModel;


namespace Torritix.QuickConnect.UI.ToolsAndSettingsMenu.ViewModels
{
    public class MailConfigurationsDialogViewModel : ViewModelBase
    {
        private ICommand _addMailConfigCommand;
        private ICommand _editMailConfigCommand;
        private ICommand _deleteMailConfigCommand;

        public ICommand AddMailConfigCommand
        {
            get
            {
                if (_addMailConfigCommand == null)
                {
                    // The add command ignores its parameter and passes no profile, so the dialog
                    // view model receives null and starts a new profile.
                    _addMailConfigCommand = new DelegateCommand<object>(o =>
                    {
                        AddEditMailConfigCommandImpl();
                    });
                }

                return _addMailConfigCommand;
            }
        }

        public ICommand EditMailConfigCommand
        {
            get
            {
                if (_editMailConfigCommand == null)
                {
                    // Edit runs the same routine as add but with the selected profile;
                    // CanEditMailConfig keeps it disabled while nothing is selected.
                    _editMailConfigCommand = new DelegateCommand<EmailConfig>(AddEditMailConfigCommandImpl,
                                                                              CanEditMailConfig);
                }

                return _editMailConfigCommand;
            }
        }

        public ICommand DeleteMailConfigCommand
        {
            get
            {
                if (_deleteMailConfigCommand == null)
                {
                    _deleteMailConfigCommand = new DelegateCommand<EmailConfig>(DeleteMailConfig, CanDeleteMailConfig);
                }

                return _deleteMailConfigCommand;
            }
        }

        public MailConfigurationsDialogViewModel()
        {
            
        }


        private static Logger _log = LogManager.GetCurrentClassLogger();

        public void AddEditMailConfig(EmailConfig cfg)
        {
            // Stores the edited profile in the configuration collection, then refreshes that
            // collection's default view so bound lists redraw it.
            LocalConfiguration.MailConfigurations.SetItemData(cfg, true);
            CollectionViewSource.GetDefaultView(LocalConfiguration.MailConfigurations).Refresh();
        }

        /// <summary>
        /// Deleting needs a selected profile that is not the default one, so the default profile
        /// cannot be removed from this dialog.
        /// </summary>
        public bool CanDeleteMailConfig(EmailConfig config)
        {
            return (config != null && !config.IsDefault);
        }

        public bool CanEditMailConfig(EmailConfig config)
        {
            return (config != null);
        }

        private void AddEditMailConfigCommandImpl(EmailConfig config = null)
        {
            // The dialog edits a clone, so cancelling leaves the listed profile untouched; a null
            // config stays null and stands for a new profile.
            EmailConfig cfg = (config == null) ? null : config.Clone();
            var vm = new AddEditMailConfigDialogViewModel(cfg);

            var dialog = new AddEditMailConfigDialog();
            // ShowDialog returns a nullable bool; only true saves, so false and null both discard
            // the edit.
            if (CommonDialog.ShowDialog(dialog, vm) == true)
            {
                AddEditMailConfig(vm.Config);
            }
        }

        private void DeleteMailConfig(EmailConfig config)
        {
            // Removal and refresh happen only when the user confirms the question; any other
            // answer leaves the collection unchanged.
            if (QCMessageBox.Show("Are you sure you want to delete this outgoing mail profile?", 
                "Delete this outgoing mail profile?", 
                InformationWindowType.AskUser) == true)
            {
                LocalConfiguration.MailConfigurations.DeleteItem(config, true);
                CollectionViewSource.GetDefaultView(LocalConfiguration.MailConfigurations).Refresh();
            }
        }
    }
}
