/*
 * Lists the password synchronization rules held in local configuration as PassSyncRuleItem
 * wrappers and rebuilds the whole list whenever connections change. Adding runs a two-page wizard
 * over a PwdSyncRuleData, then saves the new rule and appends it when the wizard ends with OK.
 * Deleting asks for confirmation, removes the rule from configuration, then removes its item. Each
 * item edits its own rule in a multi-tab dialog after trying to connect both connections and cache
 * their schemas, and it saves the rule only when that dialog returns true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.ConfigurationManagers;
using System.Windows.Input;
using Torritix.QuickConnect.UI.UICommon.Wizard;
using Torritix.QuickConnect.UI.DataContexts;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UI.BasicControls;
using Torritix.QuickConnect.UI.BasicControls.ViewModels;
using NLog;
using System.Windows;

namespace Torritix.QuickConnect.UI.Tabs.PasswordSyncTab.ViewModels
{
    class PasswordSyncTabViewModel : ViewModelBase
    {
        private static NLog.Logger _log = NLog.LogManager.GetCurrentClassLogger();

        private PropertyObserver<ConnectionsManager> _connectionsObserver;

        private ObservableCollection<PassSyncRuleItem> _passSyncRuleItems;
        public ObservableCollection<PassSyncRuleItem> PassSyncRuleItems
        {
            get
            {
                return _passSyncRuleItems;
            }
            set
            {
                _passSyncRuleItems = value;
                Notify("PassSyncRuleItems");
            }
        }

        #region Commands

        private ICommand _addPassSyncRuleCommand;
        public ICommand AddPassSyncRuleCommand
        {
            get
            {
                if (_addPassSyncRuleCommand == null)
                    _addPassSyncRuleCommand = new DelegateCommand<object>((o) =>
                    {
                        AddPassSyncRule();
                    });
                return _addPassSyncRuleCommand;
            }
        }

        private ICommand _deletePassSyncRuleCommand;
        public ICommand DeletePassSyncRuleCommand
        {
            get
            {
                if (_deletePassSyncRuleCommand == null)
                    _deletePassSyncRuleCommand = new DelegateCommand<PassSyncRuleItem>(
                        this.DeletePassSyncRule);

                return _deletePassSyncRuleCommand;
            }
        }

        #endregion


        public PasswordSyncTabViewModel()
        {
            _passSyncRuleItems = new ObservableCollection<PassSyncRuleItem>();

            // A connection change triggers a full reload of the rules from configuration.
            _connectionsObserver = new PropertyObserver<ConnectionsManager>(LocalConfiguration.Connections)
                .RegisterHandler("Changed", c => { FillPassSyncRuleItems(); });

            FillPassSyncRuleItems();
        }

        private void FillPassSyncRuleItems()
        {
            Dictionary<Guid, PasswordSynchronizationRule> rules = LocalConfiguration.GetPasswordSynchronizationRules();
            // A new collection replaces the old one through the setter, so the change is
            // announced; the order follows the dictionary's enumeration of its values.
            var passItems = new ObservableCollection<PassSyncRuleItem>(rules.Values.Select(r => new PassSyncRuleItem(r)));
            PassSyncRuleItems = passItems;
        }

        private void AddPassSyncRule()
        {
            using (PwdSyncRuleData data = new PwdSyncRuleData())
            {
                // The first wizard page is chained to the second through NextPage.
                PasswordSyncRule_Add1 page = new PasswordSyncRule_Add1
                {
                    NextPage = new PasswordSyncRule_Add2()
                };

                NavigationWizard.ShowWizardDialog(page, data, "Add Password Sync Rule", isOk =>
                {
                    // On OK the rule is saved to configuration before its item is appended; on
                    // cancel nothing changes.
                    if (isOk)
                    {
                        LocalConfiguration.SavePasswordSynchronizationRule(data.PasswordSyncRule);
                        PassSyncRuleItems.Add(new PassSyncRuleItem(data.PasswordSyncRule));
                    }
                });
            }
        }

        private void DeletePassSyncRule(PassSyncRuleItem item)
        {
            bool? res = QCMessageBox.Show("Are you sure you want to delete this password sync rule?",
                "Delete this password sync rule?", InformationWindowType.ConfirmationWindow);

            // Only an explicit true deletes; false or null, such as a closed window, keeps the
            // rule.
            if (res == true)
            {
                // Removed from configuration first, then from the list shown.
                LocalConfiguration.DeletePasswordSynchronizationRule(item.Rule.Id);
                PassSyncRuleItems.Remove(item);
            }
        }
    }


    public class PassSyncRuleItem : Notifier
    {
        private PasswordSynchronizationRule _rule;
        public PasswordSynchronizationRule Rule
        {
            get { return _rule; }
            // Private, so the rule is fixed by the constructor; after changing the rule object
            // itself, NotifyRule raises the change notice.
            private set { _rule = value; Notify("Rule"); }
        }

        #region Commands

        private ICommand _editPassSyncRuleCommand;
        public ICommand EditPassSyncRuleCommand
        {
            get
            {
                if (_editPassSyncRuleCommand == null)
                    _editPassSyncRuleCommand = new DelegateCommand<PagesToOpen>(this.EditPassSyncRule);

                return _editPassSyncRuleCommand;
            }
        }

        #endregion

        public PassSyncRuleItem(PasswordSynchronizationRule rule)
        {
            _rule = rule;
        }

        private void EditPassSyncRule(PagesToOpen pageToOpen)
        {
            // Only the options dialog value is handled; any other value does nothing.
            if (pageToOpen == PagesToOpen.PassSyncOptionsDialog)
            {
                Connection conn1, conn2;
                // Both the source and the target connection must exist in configuration; otherwise
                // a message is shown and nothing opens.
                if (LocalConfiguration.Connections.TryGetValue(_rule.SourceConnectionId, out conn1) &&
                    LocalConfiguration.Connections.TryGetValue(_rule.TargetConnectionId, out conn2))
                {
                    using (PwdSyncRuleData dataForPagesVM = new PwdSyncRuleData(this.Rule, conn1, conn2))
                    {
                        try // try to get schema for pages
                        {
                            // Runs the connect-and-cache step with a splash control; a failure is
                            // reported in a message box and the dialog still opens afterwards.
                            LongOperation.Process(dataForPagesVM.EnsureConnectedAndSchemasCached, new SplashControl());
                        }
                        catch (Exception ex)
                        {
                            QCMessageBox.Show(ex, "Cannot connect or get schema");
                        }

                        MultiTabEditPage page = new MultiTabEditPage
                        {
                            PageTitle = "Password Sync Settings",
                            ShowDescription = false,
                        };

                        PasswordSyncOptionsDialogViewModel vM = new PasswordSyncOptionsDialogViewModel(dataForPagesVM);
                        
                        bool? res = CommonDialog.ShowDialog(page, vM);
                        // Only a true result saves; false or null leaves configuration unchanged.
                        if (res.HasValue && res.Value == true)
                        {
                            LocalConfiguration.SavePasswordSynchronizationRule(this.Rule);
                        }
                    }
                }
                else
                {
                    QCMessageBox.Show("", "Cannot get source and targets connections data");
                }
            }
        }

        public void NotifyRule()
        {
            // Lets outside code announce a change to Rule after changing the rule object in place.
            Notify("Rule"); 
        }
    }
}
