/*
 * Code-behind for a dialog listing classes in a sortable grid view. The initial sort runs on load
 * only when a DataContext is present, and header clicks sort through SortingUtils, with the last
 * header and direction kept in fields between clicks.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Torritix.QuickConnect.UI.UICommon;

namespace Torritix.QuickConnect.UI.Connectors.TelveDex
{
    /// <summary>
    /// Interaction logic for ClassSelectionDialog.xaml
    /// </summary>
    public partial class ClassSelectionDialog : DialogPage
    {
        GridViewColumnHeader _lastHeaderObjectTypesClicked;
        ListSortDirection _lastObjectTypesDirection = ListSortDirection.Ascending;


        public ClassSelectionDialog()
        {
            InitializeComponent();
            Loaded += (sender, e) => 
            {
                if(DataContext != null)
                {
                    SortingUtils.InitialSort(this, listClasses);
                }
            };
        }

        void HeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            var headerClicked = e.OriginalSource as GridViewColumnHeader;

            if (headerClicked == null || headerClicked.Column == null) return;

            var columnHeaderContent = headerClicked.Column.Header as String;
            // Only a DisplayName header changes the compare type; every other column, including
            // untitled ones, sorts by name.
            CompareType compareType = CompareType.Name;
            if (columnHeaderContent == "DisplayName")
            {
                compareType = CompareType.DisplayName;
            }
            SortingUtils.Sort(this, listClasses, headerClicked, ref _lastHeaderObjectTypesClicked, ref _lastObjectTypesDirection, compareType);
        }
    }
}
