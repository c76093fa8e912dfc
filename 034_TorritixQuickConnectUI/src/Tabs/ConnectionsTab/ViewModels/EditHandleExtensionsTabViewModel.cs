/*
 * Drives the list of extension handlers on a connection. Its commands add, edit, delete, reorder
 * and enable or disable handlers, all acting directly on the ConnectionExtensionHandlers
 * collection it was given. Adding runs a wizard and editing runs a tabbed dialog, both built
 * around a Page1_ChooseExtensionViewModel. Only on OK does CloseAddEditDialog copy that view
 * model's choices into a handler. Every change ends with RefreshList so views bound to the
 * collection re-read it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UI.DataContexts;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.UI.Tabs.ConnectionsTab.AddConnectionExtensionWizard;
using Torritix.QuickConnect.UI.Tabs.ConnectionsTab.AddConnectionExtensionWizard.ViewModels;
using Torritix.QuickConnect.UI.BasicControls;
using System.Windows;
using Torritix.QuickConnect.UI.BasicControls.ViewModels;
using System.Windows.Controls;
using Torritix.QuickConnect.UI.UICommon.Wizard;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using System.Windows.Data;
using NLog;

namespace Torritix.QuickConnect.UI.Tabs.ConnectionsTab.ViewModels
{
    public class EditHandleExtensionsTabViewModel : ViewModelBase
    {
        private static Logger _log = LogManager.GetCurrentClassLogger();

        private ConnectionExtensionHandlers _connectionExtensions;

        public ConnectionExtensionHandlers ConnectionExtensions
        {
            get { return _connectionExtensions; }
            set { _connectionExtensions = value;
            Notify("ConnectionExtensions"); }
        }

        public EditHandleExtensionsTabViewModel(ConnectionExtensionHandlers data)
        {
            _connectionExtensions = data;
        }

        #region AddHandlerCommand

        private ICommand _addHandlerCommand;
        public ICommand AddHandlerCommand
        {
            get
            {
                // Commands are created on first read and then reused. Add ignores its parameter
                // and always passes null, which selects add mode.
                if (_addHandlerCommand == null)
                    _addHandlerCommand = new DelegateCommand<object>(o => AddEditHandler(null));
                return _addHandlerCommand;
            }
        }

        #endregion

        #region EditHandlerCommand

        private ICommand _editHandlerCommand;
        public ICommand EditHandlerCommand
        {
            get
            {
                if (_editHandlerCommand == null)
                    _editHandlerCommand = new DelegateCommand<ConnectionExtensionHandler>(AddEditHandler);
                return _editHandlerCommand;
            }
        }

        #endregion

        #region DeleteHandlerCommand

        private ICommand _deleteHandlerCommand;
        public ICommand DeleteHandlerCommand
        {
            get
            {
                if (_deleteHandlerCommand == null)
                    _deleteHandlerCommand = new DelegateCommand<ConnectionExtensionHandler>(DeleteHandler);
                return _deleteHandlerCommand;
            }
        }

        #endregion

        #region MoveUp/Down Commands

        private ICommand _moveUpCommand;
        public ICommand MoveUpCommand
        {
            get
            {
                if (_moveUpCommand == null)
                    _moveUpCommand = new DelegateCommand<ConnectionExtensionHandler>(o => Move(o, true), o => CanMove(o, true));
                return _moveUpCommand;
            }
        }

        private ICommand _moveDownCommand;
        public ICommand MoveDownCommand
        {
            get
            {
                if (_moveDownCommand == null)
                    _moveDownCommand = new DelegateCommand<ConnectionExtensionHandler>(o => Move(o, false), o => CanMove(o, false));
                return _moveDownCommand;
            }
        }

        #endregion

        #region SwitchHandlerStateCommand

        private ICommand _switchHandlerStateCommand;
        public ICommand SwitchHandlerStateCommand
        {
            get
            {
                if (_switchHandlerStateCommand == null)
                    _switchHandlerStateCommand = new DelegateCommand<ConnectionExtensionHandler>(SwitchHandlerState);
                return _switchHandlerStateCommand;
            }
        }

        #endregion

        private void Move(ConnectionExtensionHandler o, bool toMoveUp)
        {
            // Remove, then reinsert one step over. Moving index 2 up removes it and inserts it at
            // 1. Moving index 2 down inserts it at 3 in the list shortened by one, which places it
            // after the original next item.
            int i = toMoveUp ? -1 : 1;
            var index = _connectionExtensions.IndexOf(o);
            // An item not in the list is ignored.
            if (index >= 0)
            {
                _connectionExtensions.RemoveAt(index);
                _connectionExtensions.Insert(index + i, o);
                RefreshList();
            }
        }

        private bool CanMove(ConnectionExtensionHandler o, bool toMoveUp)
        {
            var index = _connectionExtensions.IndexOf(o);
            // An item that is not found has index -1, so it cannot move up but passes the down
            // check whenever the list is non-empty; Move then does nothing with it.
            return (toMoveUp && index > 0) || (!toMoveUp && index < _connectionExtensions.Count - 1);
        }



        /// <summary>
        /// Adds or edit the handler
        /// </summary>
        /// <param name="handler">null to add, not-null to edit</param>
        private void AddEditHandler(ConnectionExtensionHandler handler)
        {
            var isEdit = handler != null;

            // The same page and view model serve both modes. The view model constructor throws if
            // an edited handler's extension is no longer available.
            var page = new Page1_ChooseExtension();///Create
            Page1_ChooseExtensionViewModel vm = new Page1_ChooseExtensionViewModel(handler);
            
            if (isEdit)
            {
                page.DataContext = vm;
                MultiTabEditPage mtep = new MultiTabEditPage
                {
                    PageTitle = "Edit handler settings",
                    Description = "Edit the connection handler settings."
                };
                // This adapter lookup works because edit-mode construction always stores a
                // configured adapter for the selected extension.
                EditExtensionHandlerViewModel md = new EditExtensionHandlerViewModel(page, vm.Extensions[vm.SelectedExtension]);

                
                // ShowDialog returns a nullable result and only true saves. Cancelling leaves the
                // handler untouched, because nothing is copied into it before CloseAddEditDialog.
                if(CommonDialog.ShowDialog(mtep, md) == true)
                {///ok
                    CloseAddEditDialog(true, handler, vm);
                }
            }
            else
            {
                // The wizard reports its outcome through the callback, and a new handler is
                // created only when it closes with OK.
                NavigationWizard.ShowWizardDialog(page, vm, 
                    "Add handler",
                    isOk =>
                    {
                        if (isOk)
                        {///ok
                            CloseAddEditDialog(false, handler, vm);
                        }
                    });                             
            }
        }

        private void CloseAddEditDialog(bool isEdit, ConnectionExtensionHandler handler, Page1_ChooseExtensionViewModel vm)
        {
            ///save extension handler data
            var ehandler = isEdit ? handler : new ConnectionExtensionHandler();
            // Editing updates the existing handler in place, so its position and IsEnabled state
            // are kept. Adding appends a new handler at the end.
            ehandler.Name = vm.HandlerName;
            ehandler.ExtensionCommand = vm.SelectedConnectionExtensionCommand;
            ehandler.HandlingMethod = vm.SelectedHandlingMethod;
            ehandler.HandlingMethodSeq = vm.SelectedHandlingMethodSeq;

            if (!isEdit)
            {
                _connectionExtensions.Add(ehandler);
            }

            RefreshList();
        }

        private void DeleteHandler(ConnectionExtensionHandler ext)
        {
            bool? result = QCMessageBox.Show("Are you sure you want to delete this handler?",
                                               "Delete this handler?",
                                               InformationWindowType.Question);
            // The message box result is nullable. Only an explicit true deletes; null or false
            // keep the handler.
            if (result == true)
            {
                _connectionExtensions.Remove(ext);
                RefreshList();
            }
        }

        private void SwitchHandlerState(ConnectionExtensionHandler ext)
        {
            // Only the item changes here, not the collection, hence the explicit refresh
            // afterwards.
            ext.IsEnabled = !ext.IsEnabled;
            RefreshList();
        }

        private void RefreshList()
        {
            // Refreshes the default collection view for the list, which re-reads its items and
            // order and reapplies any sort or filter set on that view.
            CollectionViewSource.GetDefaultView(ConnectionExtensions).Refresh();
        }
    }
}
