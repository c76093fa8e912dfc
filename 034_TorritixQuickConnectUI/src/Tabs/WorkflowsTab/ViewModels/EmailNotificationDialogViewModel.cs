/*
 * View model for a workflow's email notification settings. It lets the user add, edit or delete
 * notification rules and edit a mail configuration, each through a modal dialog or a Yes/No box.
 * Rule changes go to the list in the workflow's EmailWorkflowNotificationConfig, and that list's
 * default collection view is refreshed afterwards so bound views show the change. Mail
 * configuration edits go to LocalConfiguration.MailConfigurations, not to the workflow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using System.Windows.Input;
using NLog;
using System.Windows.Data;

namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab.ViewModels
{
    public class EmailNotificationDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// Need a logger to use for logging.
        /// </summary>
        private static Logger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Set directly by the constructor, so no change notification is raised there. Only the
        /// ParentWorkflow setter notifies.
        /// </summary>
        private Workflow _parentWorkflow;
        /// <summary>
        /// This workflow is sent to the UI from the backend.  We set the values we want or don't want.
        /// </summary>
        public Workflow ParentWorkflow
        {
            get { return _parentWorkflow; }
            set
            {
                _parentWorkflow = value;
                Notify("ParentWorkflow");
            }
        }

        public EmailNotificationDialogViewModel(Workflow parentWorkflow)
        {
            _parentWorkflow = parentWorkflow;
        }

        private ICommand _addNotificationConfigCommand;
        public ICommand AddNotificationConfigCommand
        {
            get
            {
                // The command parameter is ignored. Passing null tells AddEditNotificationConfig
                // to create a new rule.
                return _addNotificationConfigCommand ?? (_addNotificationConfigCommand = new DelegateCommand<object>(
                    (o) =>
                    {
                        AddEditNotificationConfig(null);
                    }));
            }
        }

        /// <summary>
        /// A null config means a new rule. Otherwise the given rule, which is already in the list,
        /// is edited in place by the dialog.
        /// </summary>
        public void AddEditNotificationConfig(EmailNotificationEventConfig config)
        {
            bool isNew = config == null;
            // The snapshot is taken before the dialog opens because the editor view model is
            // handed the live object. A cancel puts this copy back.
            EmailNotificationEventConfig originalConfig = isNew ? null : config.Clone();

            EMailNotificationAddDialog editor = new EMailNotificationAddDialog();
            EmailNotificationAddDialogViewModel vm = isNew ?
                new EmailNotificationAddDialogViewModel() :
                new EmailNotificationAddDialogViewModel(config);

             bool? result = CommonDialog.ShowDialog(editor, vm);
             // GetValueOrDefault is true only for a non-null true, so a null result is handled
             // like a cancel.
             if(result.GetValueOrDefault() && result.HasValue)
             {
                 // An accepted edit needs no list change because the object was edited in place.
                 // Only a new rule, vm.Config, is appended.
                 if(isNew)
                 {
                     _parentWorkflow.EmailWorkflowNotificationConfig.EmailNotifConfigs.Add(vm.Config);
                 }
             }
             else
             {
                 if(!isNew)
                 {
                     // On cancel of an edit, the rule is replaced at its own position by the
                     // pre-dialog clone. This drops any changes the dialog made.
                     _parentWorkflow.EmailWorkflowNotificationConfig.EmailNotifConfigs[_parentWorkflow.EmailWorkflowNotificationConfig.EmailNotifConfigs.IndexOf(config)] = originalConfig;
                 }
             }
             // This runs on every path, even a cancelled add. It makes property changes made in
             // place to an existing item appear in the bound list.
             CollectionViewSource.GetDefaultView(_parentWorkflow.EmailWorkflowNotificationConfig.EmailNotifConfigs).Refresh();
        }

        private ICommand _editNotificationConfigCommand;
        public ICommand EditNotificationConfigCommand
        {
            get
            {
                // Edit and delete share CanEditNotificationConfig, so both are disabled while no
                // rule is passed (null).
                return _editNotificationConfigCommand ?? (_editNotificationConfigCommand = new DelegateCommand<EmailNotificationEventConfig>(AddEditNotificationConfig, CanEditNotificationConfig));
            }
        }

        public bool CanEditNotificationConfig(EmailNotificationEventConfig config)
        {
            return config != null;
        }

        private ICommand _deleteNotificationConfigCommand;
        public ICommand DeleteNotificationConfigCommand
        {
            get
            {
                return _deleteNotificationConfigCommand ?? (_deleteNotificationConfigCommand = new DelegateCommand<EmailNotificationEventConfig>(DeleteNotificationConfig, CanEditNotificationConfig));
            }
        }

        public void DeleteNotificationConfig(EmailNotificationEventConfig config)
        {
            // Only a Yes answer (true) goes on to remove the rule.
            bool? result = QCMessageBox.Show("Are you sure you want to delete this notification rule?",
                "Delete this notification rule?",
                InformationWindowType.YesNo);

            if (result.GetValueOrDefault() && result.HasValue)
            {
                 try
                 {
                     _parentWorkflow.EmailWorkflowNotificationConfig.EmailNotifConfigs.Remove(config);
                     CollectionViewSource.GetDefaultView(_parentWorkflow.EmailWorkflowNotificationConfig.EmailNotifConfigs).Refresh();
                 }
                 catch
                 { 
                 }
             }
        }

        private ICommand _editMailConfigurationCommand;
        public ICommand EditMailConfigurationCommand
        {
            get
            {
                return _editMailConfigurationCommand ?? (_editMailConfigurationCommand = new DelegateCommand<EmailConfig>(EditMailConfiguration, CanEditMailConfiguration));
            }
        }

        /// <summary>
        /// The edited configuration is only saved when the dialog returns true. It is then passed
        /// to EditMailConfig as vm.Config.
        /// </summary>
        public void EditMailConfiguration(EmailConfig config)
        {
            AddEditMailConfigDialogViewModel vm = new AddEditMailConfigDialogViewModel(config);
            AddEditMailConfigDialog dialog = new AddEditMailConfigDialog();
            bool? result = CommonDialog.ShowDialog(dialog, vm);

            if (result.GetValueOrDefault() && result.HasValue)
            {
                EditMailConfig(vm.Config);
            }
        }

        public void EditMailConfig(EmailConfig cfg)
        {
            // The configuration is stored in the shared LocalConfiguration.MailConfigurations,
            // then that collection's default view is refreshed for its bound views.
            LocalConfiguration.MailConfigurations.SetItemData(cfg, true);
            CollectionViewSource.GetDefaultView(LocalConfiguration.MailConfigurations).Refresh();
        }

        public bool CanEditMailConfiguration(EmailConfig config)
        {
            return config != null;
        }
    }
}
