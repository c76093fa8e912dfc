/*
 * Manages the extension handlers attached to a workflow step, editing in place the
 * WorkflowStepExtensionHandlers collection passed in by its owner. Commands add, edit, delete,
 * reorder and enable or disable entries. Add and edit both go through AddEditHandler, which builds
 * a Page1_ChooseExtensionViewModel and shows either a tabbed edit dialog or the wizard. When the
 * user confirms, CloseAddEditDialog copies the chosen values into a handler. Every change ends
 * with RefreshList so the collection's default view redraws.
 */
namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab.EditStep.ViewModels
{
    using System.Windows.Input;
    using Torritix.QuickConnect.UI.BasicControls;
    using Torritix.QuickConnect.UI.BasicControls.ViewModels;
    using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
    using Torritix.QuickConnect.UI.UICommon.Wizard;
    using Torritix.QuickConnect.ServiceModel;
    using Torritix.QuickConnect.UnifiedConnectorModel.UI;
    using System;
    using NLog;

    public class WorkflowStepHandlersTabViewModel : ViewModelBase
    {
        private static Logger _log = LogManager.GetCurrentClassLogger();
        private WorkflowStepExtensionHandlers _extensionHandlers;

        public WorkflowStepExtensionHandlers ExtensionsHandlers
        {
            get { return _extensionHandlers; }
            set
            {
                _extensionHandlers = value;
                Notify("ExtensionsHandlers");
            }
        }

        #region Commands

        /// <summary>
        /// Each command is created on first get and cached, so bindings keep receiving the same
        /// instance.
        /// </summary>
        private ICommand _addHandlerCommand;
        private ICommand _editHandlerCommand;
        private ICommand _deleteHandlerCommand;
        private ICommand _moveUpCommand;
        private ICommand _moveDownCommand;
        private ICommand _switchHandlerStateCommand;

        public ICommand AddHandlerCommand
        {
            get
            {
                if (_addHandlerCommand == null)
                {
                    // The command parameter is ignored and null is passed, which puts
                    // AddEditHandler into add mode.
                    _addHandlerCommand = new DelegateCommand<object>(o => AddEditHandler(null));
                }
                return _addHandlerCommand;
            }
        }

        public ICommand EditHandlerCommand
        {
            get
            {
                if (_editHandlerCommand == null)
                {
                    _editHandlerCommand = new DelegateCommand<WorkflowStepExtensionHandler>(AddEditHandler);
                }
                return _editHandlerCommand;
            }
        }

        public ICommand DeleteHandlerCommand
        {
            get
            {
                if (_deleteHandlerCommand == null)
                {
                    _deleteHandlerCommand = new DelegateCommand<WorkflowStepExtensionHandler>(DeleteHandler);
                }
                return _deleteHandlerCommand;
            }
        }

        public ICommand MoveUpCommand
        {
            get
            {
                if (_moveUpCommand == null)
                {
                    _moveUpCommand = new DelegateCommand<WorkflowStepExtensionHandler>(o => Move(o, true), o => CanMove(o, true));
                }
                return _moveUpCommand;
            }
        }

        public ICommand MoveDownCommand
        {
            get
            {
                if (_moveDownCommand == null)
                {
                    _moveDownCommand = new DelegateCommand<WorkflowStepExtensionHandler>(o => Move(o, false), o => CanMove(o, false));
                }
                return _moveDownCommand;
            }
        }

        public ICommand SwitchHandlerStateCommand
        {
            get
            {
                if (_switchHandlerStateCommand == null)
                {
                    _switchHandlerStateCommand =
                        new DelegateCommand<WorkflowStepExtensionHandler>(SwitchHandlerState);
                }
                return _switchHandlerStateCommand;
            }
        }

        #endregion Commands

        public WorkflowStepHandlersTabViewModel(WorkflowStepExtensionHandlers data)
        {
            _extensionHandlers = data;
        }

        private void Move(WorkflowStepExtensionHandler o, bool toMoveUp)
        {
            // Removing first and reinserting at the shifted index moves by one slot: at index 2
            // moving up, the handler is reinserted at 1; at index 1 of 3 moving down, it goes to
            // index 2 of the shortened list, the end.
            var offset = toMoveUp ? -1 : +1;
            int oldIndex = _extensionHandlers.IndexOf(o);

            // A handler not found in the list (index -1) leaves the collection unchanged.
            if (oldIndex >= 0)
            {
                _extensionHandlers.RemoveAt(oldIndex);
                _extensionHandlers.Insert(oldIndex + offset, o);

                RefreshList();
            }
        }

        private bool CanMove(WorkflowStepExtensionHandler o, bool toMoveUp)
        {
            var index = _extensionHandlers.IndexOf(o);

            // With 3 handlers, index 0 cannot move up and index 2 cannot move down; a handler not
            // found (index -1) passes the down check, but Move then does nothing.
            var cond = toMoveUp && index > 0 ||
                       !toMoveUp && index < _extensionHandlers.Count - 1;
            
            return cond;
        }

        private void AddEditHandler(WorkflowStepExtensionHandler handler)
        {
            var isEdit = handler != null;
            var page1 = new Page1_ChooseExtension();
            
            var vm = new EditStep.ViewModels.Page1_ChooseExtensionViewModel(handler);

            // The tabbed dialog is used only when editing a handler whose extension was matched.
            // An edit whose extension is not available falls through to the wizard, and on OK that
            // wizard still updates the existing handler because isEdit is passed on.
            if (isEdit && vm.SelectedExtension != null)
            {
                //We would already have selected extension for editing -- in this case show another tab for extension editing
                page1.DataContext = vm;

                var multiTabPage = new MultiTabEditPage
                {
                    PageTitle = "Edit handler settings",
                    Description = "Edit the step handler settings.",
                };

                // This branch runs only when the constructor matched the handler to an installed
                // extension, so SelectedExtension is set for the dictionary lookup.
                var multiTabPageVM = new EditExtensionHandlerViewModel(page1, vm.Extensions[vm.SelectedExtension]);

                bool? res = CommonDialog.ShowDialog(multiTabPage, multiTabPageVM);

                // Proceeds only when the dialog returned true; false or null discards the edits.
                if(res.GetValueOrDefault() && res.HasValue)
                    CloseAddEditDialog(true, handler, vm);

            }
            else
            {
                //Add new fresh extension, or choose one again for a handler whose extension is not installed
                NavigationWizard.ShowWizardDialog(page1, vm, "Add handler",
                                                  isOk => { if (isOk) CloseAddEditDialog(isEdit, handler, vm); });
            }
        }

        private void CloseAddEditDialog(bool isEdit,
            WorkflowStepExtensionHandler handler,
            Page1_ChooseExtensionViewModel vm)
        {
            // In edit mode the existing object is updated in place, so it keeps its position and
            // IsEnabled state; only a new handler is appended.
            var handlers = isEdit ? handler : new WorkflowStepExtensionHandler();
            handlers.Name = vm.HandlerName;
            handlers.ExtensionCommand = vm.SelectedExtensionCommand;
            handlers.HandlingMethodSeq = vm.SelectedHandlingMethodSeq;

            if (!isEdit)
                _extensionHandlers.Add(handlers);

            RefreshList();
        }

        private void DeleteHandler(WorkflowStepExtensionHandler ext)
        {
            bool? r = QCMessageBox.Show("Are you sure you want to delete this handler?",
                                        "Delete this handler?",
                                        InformationWindowType.YesNo);

            // Deletes only on an explicit true answer; false or null keeps the handler.
            if (r.GetValueOrDefault() && r.HasValue)
            {
                _extensionHandlers.Remove(ext);
                RefreshList();
            }
        }

        private void SwitchHandlerState(WorkflowStepExtensionHandler ext)
        {
            // The flag is flipped in place, and the refresh follows so the view re-reads the
            // changed item.
            ext.IsEnabled = !ext.IsEnabled;
            RefreshList();
        }

        private void RefreshList()
        {
            // Refresh rebuilds the collection's default view, re-applying any sort or filter and
            // redisplaying the items.
            System.Windows.Data.CollectionViewSource.GetDefaultView(ExtensionsHandlers).Refresh();
        }
    }
}
