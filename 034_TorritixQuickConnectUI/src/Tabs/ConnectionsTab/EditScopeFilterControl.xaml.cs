/*
 * Lets the user add conditions to a connection's scope filters, which map an object name to a
 * Filter made of SubFilter groups of conditions. Adding runs the FilterConfiguration dialog
 * against a view model and then places the configured condition under the selected object. After a
 * condition control is deleted, FilterDeleted drops the object's key once its filter is empty.
 * Both paths read _data, which the DataContextChanged handler sets and which must hold a
 * ConnectionData before either runs.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UI.DataContexts;
using Torritix.QuickConnect.UI.ViewModels;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using System.Collections.ObjectModel;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.UI.BasicControls;

namespace Torritix.QuickConnect.UI.Tabs.ConnectionsTab
{
    /// <summary>
    /// Interaction logic for EditScopeFilterControl.xaml
    /// </summary>
    public partial class EditScopeFilterControl : UserControl
    {
        /// <summary>
        /// Reset on every DataContext change; it is null when the context is not a ConnectionData.
        /// </summary>
        ConnectionData _data;
        ICommand _addConditionCommand;

        public ICommand AddConditionCommand
        {
            get
            {
                if (_addConditionCommand == null)
                {
                    _addConditionCommand = new DelegateCommand<object>(o => AddCondition());
                }

                return _addConditionCommand;
            }
        }

        private void AddCondition()
        {
            // The dialog offers the object names that already have filters. OR is offered only
            // once at least one object has a filter.
            FilterConfigurationViewModel model = new FilterConfigurationViewModel()
            {
                RecentlySelectedObjects = new ObservableCollection<string>(_data.Connection.Filters.Keys),
                CanUseOR = _data.Connection.Filters.Count > 0,
                CanSelectObject = true,
                ConnectionData = _data
            };

            FilterConfiguration dlg = new FilterConfiguration();
            // Nothing is changed unless the dialog returns true.
            if (CommonDialog.ShowDialog(dlg, model) == true)
            {
                Filter newFilter = null;
                if (_data.Connection.Filters.ContainsKey(model.SelectedObject))
                {
                    newFilter = _data.Connection.Filters[model.SelectedObject];
                    // For an object that already has a filter, choosing OR, or not being offered
                    // it, starts a new sub-filter holding the condition; otherwise the condition
                    // joins the last sub-filter. For example, for a filter with two sub-filters
                    // where OR is not chosen, the condition goes into the second one.
                    if (!model.CanUseOR || model.ApplyOR)
                    {
                        SubFilter newSubFilter = new SubFilter();
                        newSubFilter.Add(model.ConfiguredCondition);
                        newFilter.Add(newSubFilter);
                    }
                    else
                    {
                        newFilter[newFilter.Count - 1].Add(model.ConfiguredCondition);
                    }
                    // Refreshes the filter's default collection view so lists bound to it show the
                    // added condition.
                    CollectionViewSource.GetDefaultView(newFilter).Refresh();
                }
                else
                {
                    // A new object gets a filter with a single sub-filter holding the condition.
                    // The map's view is then refreshed so the new object appears.
                    newFilter = new Filter();
                    SubFilter subFilter = new SubFilter();
                    subFilter.Add(model.ConfiguredCondition);
                    newFilter.Add(subFilter);
                    _data.Connection.Filters.Add(model.SelectedObject, newFilter);
                    CollectionViewSource.GetDefaultView(_data.Connection.Filters).Refresh();
                }
            }
        }
        
        public EditScopeFilterControl()
        {
            InitializeComponent();

            this.DataContextChanged += (sender, e) =>
            {
                _data = this.DataContext as ConnectionData;
            };
        }

        private void FilterDeleted(object sender, RoutedEventArgs e)
        {
            FilterConditionControl control = sender as FilterConditionControl;
            // The sender must be a FilterConditionControl. A Filter's Count is its number of
            // sub-filters, so once that reaches zero the object's key is removed and the bound
            // list refreshed.
            if (_data.Connection.Filters[control.ObjectType].Count == 0)
            {
                _data.Connection.Filters.Remove(control.ObjectType);
                CollectionViewSource.GetDefaultView(_data.Connection.Filters).Refresh();
            }
        }

        void EditScopeFilterControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _data = this.DataContext as ConnectionData;
        }
    }
}
