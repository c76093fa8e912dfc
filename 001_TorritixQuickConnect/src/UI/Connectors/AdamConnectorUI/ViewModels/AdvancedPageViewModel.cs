/*
 * View model for the advanced page's list of per-object-type LDAP scope filters, kept through an
 * AdamConnectionInfoHelper over the page's parameter collection. Adding a filter connects on
 * demand, offers only classes that have no filter yet and creates an empty filter for the chosen
 * class. Removing a filter asks for confirmation first. After either change the view model
 * re-announces Parameters, so the bound list re-reads ScopeLdapObjectFilters, which the helper
 * rebuilds because its cache was cleared.
 */
using System.Windows.Input;
using Torritix.QuickConnect.Connectors.AdamConnector;
using Torritix.QuickConnect.QCForActiveDirectory.CommonControls;
using Torritix.QuickConnect.QCForActiveDirectory.CommonControls.ViewModels;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.UnifiedConnectorModel;
using System.Collections.Generic;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using System.Linq;
using System;

namespace Torritix.QuickConnect.UI.Connectors.AdamConnectorUI.ViewModels
{
    class AdvancedPageViewModel : ViewModelBase
    {
        private IConnectorProxy _connectorProxy;

        private AdamConnectionInfoHelper _parameters;
        public AdamConnectionInfoHelper Parameters
        {
            get 
            { 
                return _parameters;
            }
            set 
            { 
                _parameters = value;
                Notify("Parameters");
            }
        }

        private ICommand _addFilterCommand;
        public ICommand AddFilterCommand 
        {
            get
            {
                // The command is created once on first read, reused afterwards, and ignores its
                // parameter.
                if (_addFilterCommand == null)
                {
                    _addFilterCommand = new DelegateCommand<object>((o) => AddFilter());
                }
                return _addFilterCommand;
            }
        }

        private ICommand _removeFilterCommand;
        public ICommand RemoveFilterCommand
        {
            get
            {
                if (_removeFilterCommand == null)
                {
                    _removeFilterCommand = new DelegateCommand<string>(RemoveFilter);
                }
                return _removeFilterCommand;
            }
        }

        public AdvancedPageViewModel(IConnectionParameterCollection connParams, IConnectorProxy connectorProxy)
        {
            _connectorProxy = connectorProxy;
            // Constructing the helper also seeds any missing default keys into connParams.
            _parameters = new AdamConnectionInfoHelper(connParams);
        }

        private void AddFilter()
        {
            try
            {
                // The class list comes from the live connection, so this connects only when not
                // already connected.
                if (!_connectorProxy.IsConnected())
                {
                    _connectorProxy.Connect(_parameters.ConnectionParameters);
                }

                var dialog = new ClassSelectionDialog();
                
                // Class names are matched against the dictionary keys, which are object types
                // without the key prefix, so a class that already has a filter is not offered
                // again.
                IList<ClassSchemaDefinition> classes = _connectorProxy.GetClasses()
                    .Where(c => !Parameters.ScopeLdapObjectFilters.ContainsKey(c.Name))
                    .ToList();
                var classSelectionViewModel = new ClassSelectionDialogViewModel(classes);

                var result = CommonDialog.ShowDialog(dialog, classSelectionViewModel);

                // A null dialog result counts as a cancel.
                if (result ?? false)
                {
                    Parameters.AddScopeLdapObjectFilter(classSelectionViewModel.SelectedClass.Name, "");
                    RefreshList();
                }
            }
            catch (Exception ex)
            {
                QCMessageBox.Show(ex, "Error while adding a new filter condition");
            }
        }

        private void RemoveFilter(string objectType)
        {
            var answer = QCMessageBox.Show("Are you sure you want to remove this filter condition from the list?", "Remove this filter condition?", InformationWindowType.Question);

            if (answer ?? false)
            {
                Parameters.RemoveScopeLdapObjectFilter(objectType);
                RefreshList();
            }
        }

        private void RefreshList()
        {
            // Parameters still refers to the same object; raising its name is what makes bindings
            // re-read the rebuilt filter dictionary.
            Notify("Parameters");
        }
    }
}
