/*
 * Code-behind for a dialog that lists attributes in a sortable grid view and closes with a
 * positive result when an item is chosen. On load it takes its view model from the DataContext,
 * applies the initial sort and arranges for the view model's ManualStop to run when the hosting
 * window closes. Header clicks map the column title to a compare type and sort through
 * SortingUtils.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Torritix.QuickConnect.UI.Connectors.TelveDex.ViewModels;
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;

namespace Torritix.QuickConnect.UI.Connectors.TelveDex
{
    /// <summary>
    /// Interaction logic for AttributeSelectionDialog.xaml
    /// </summary>
    public partial class AttributeSelectionDialog : DialogPage
    {
        ICommand _selectItemCommand;

        /// <summary>
        /// Last clicked header and sort direction, passed by reference so SortingUtils can read and
        /// update them from one click to the next.
        /// </summary>
        GridViewColumnHeader _lastHeaderAttributesClicked;
        System.ComponentModel.ListSortDirection _lastAttributesDirection = System.ComponentModel.ListSortDirection.Ascending;

        AttributeSelectionDialogViewModel _vm = null;

        public ICommand SelectItemCommand
        {
            // Created on first access and reused afterwards; the command parameter is ignored.
            get { return _selectItemCommand ?? (_selectItemCommand = new DelegateCommand<object>(_ => SaveAndExit())); }
        }

        public AttributeSelectionDialog()
        {
            InitializeComponent();
            Loaded += (sender, e) =>
                      {
                          _vm = DataContext as AttributeSelectionDialogViewModel;

                          SortingUtils.InitialSort(this, listAttributes);

                          // If the DataContext is not that view model type, _vm stays null and
                          // closing the window does nothing extra.
                          Window.GetWindow(this).Closing += (s, args) => { if (_vm != null) _vm.ManualStop(); };
                      };
        }

        void HeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            var headerClicked = e.OriginalSource as GridViewColumnHeader;

            if (headerClicked == null || headerClicked.Column == null) return;

            var columnHeaderContent = headerClicked.Column.Header as String;
            // Any title other than DisplayName or Type, including a missing one, sorts by name.
            CompareType compareType = CompareType.Name;
            if (columnHeaderContent == "DisplayName")
            {
                compareType = CompareType.DisplayName;
            }
            else if (columnHeaderContent == "Type")
            {
                compareType = CompareType.Type;
            }
            
            SortingUtils.Sort(this, listAttributes, headerClicked, ref _lastHeaderAttributesClicked, ref _lastAttributesDirection, compareType);
        }

        void SaveAndExit()
        {
            // Setting DialogResult closes the hosting window with a true result.
            Window.GetWindow(this).DialogResult = true;
        }
    }
}
