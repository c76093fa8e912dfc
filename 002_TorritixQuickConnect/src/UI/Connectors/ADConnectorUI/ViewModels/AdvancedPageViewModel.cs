/*
 * View model for the advanced page: it exposes a parameter helper and two commands that add or
 * remove per-object-type scope filters. Adding connects if needed, offers only classes that have
 * no filter yet, and stores an empty filter for the chosen class; removing asks for confirmation
 * first. After either change it re-raises the Parameters notification so bindings re-read the
 * filters.
 */
namespace Torritix.QuickConnect.UI.Connectors.ADConnectorUI.ViewModels {
    using Torritix.QuickConnect.Connectors.AdConnector;
    using QCForActiveDirectory.CommonControls;
    using QCForActiveDirectory.CommonControls.ViewModels;
    using System;
    using System.Linq;
    using System.Windows.Input;
    using UICommon.MVVMCommon;
    using UnifiedConnectorModel;
    using UnifiedConnectorModel.UI;

    internal class AdvancedPageViewModel : ViewModelBase {
        private IConnectorProxy _connectorProxy;
        private AdConnectionInfoHelper _parameters;
        private ICommand _addFilterCommand;
        private ICommand _removeFilterCommand;

        public AdConnectionInfoHelper Parameters {
            get { return _parameters; }
            set {
                _parameters = value;
                Notify("Parameters");
            }
        }

        /// <summary>
        /// Created on first read and reused afterwards; the command parameter is ignored.
        /// </summary>
        public ICommand AddFilterCommand {
            get {
                if (this._addFilterCommand == null) {
                    this._addFilterCommand = new DelegateCommand<Object>(o => { AddFilter(); });
                }

                return this._addFilterCommand;
            }
        }

        public ICommand RemoveFilterCommand {
            get {
                if (this._removeFilterCommand == null) {
                    this._removeFilterCommand = new DelegateCommand<string>(RemoveFilter);
                }

                return this._removeFilterCommand;
            }
        }

        private void AddFilter() {
            try {
                // Connects first when the proxy is not connected, using the parameters this page
                // edits, before asking it for classes.
                if (!_connectorProxy.IsConnected()) {
                    _connectorProxy.Connect(_parameters.ConnectionParameters);
                }

                // Users cannot create filters for Classes that already have filters
                // Let's create a list of classes that don't have a filter defined
                var classDialog = new ClassSelectionDialog();
                // Matching is by exact class name against the dictionary keys, so a class already
                // holding a filter is left out.
                var classes =
                    _connectorProxy.GetClasses().Where(c => !Parameters.ScopeLdapObjectFilters.ContainsKey(c.Name))
                        .ToList();
                var viewModel = new ClassSelectionDialogViewModel(classes);

                var result = CommonDialog.ShowDialog(classDialog, viewModel);
                // ShowDialog yields a nullable bool; false or null leaves the parameters
                // unchanged.
                if (result == true) {
                    Parameters.AddScopeLdapObjectFilter(viewModel.SelectedClass.Name, "");
                    RefreshList();
                }
            }
            catch (Exception exc) {
                // Any failure while connecting, listing classes or adding is shown to the user
                // instead of propagating.
                QCMessageBox.Show(exc, "Error while adding a new filter condition");
            }
        }

        private void RemoveFilter(string objectType) {
            var result = QCMessageBox.Show("Are you sure you want to remove this filter condition from the list?",
                                           "Remove this filter condition?",
                                           UnifiedConnectorModel.UI.InformationWindowType.YesNo);
            if (result == true) {
                Parameters.RemoveScopeLdapObjectFilter(objectType);
                RefreshList();
            }
        }

        /// <summary>
        /// ScopeLdapObjectFilters returns a new dictionary after an add or remove, so notifying
        /// Parameters is enough for bindings to pick it up.
        /// </summary>
        private void RefreshList() {
            Notify("Parameters");
        }

        public AdvancedPageViewModel(IConnectionParameterCollection connParams, IConnectorProxy connectorProxy) {
            _connectorProxy = connectorProxy;
            _parameters = new AdConnectionInfoHelper(connParams);
        }
    }
}
