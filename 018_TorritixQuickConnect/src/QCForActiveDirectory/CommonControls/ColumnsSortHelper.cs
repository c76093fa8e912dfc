/*
 * Sorts a ListView's items when a grid column header is clicked, by swapping the CustomSort
 * comparer on the default collection view of its ItemsSource. The state kept between clicks is the
 * last clicked header and its direction. Clicking the same header again flips the direction, and
 * the arrow template moves from the old header to the new one. Each sort also points type-ahead
 * search at the property behind the column.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Data;
using Torritix.QuickConnect.QCForActiveDirectory.CommonControls;


namespace Torritix.QuickConnect.QCForActiveDirectory.CommonControls
{
    class ColumnsSortHelper
    {
        /// <summary>
        /// Null until the first handled click; while it is null, column 0 still carries the arrow
        /// the dialog sets on load, which is why the first click clears it.
        /// </summary>
        private GridViewColumnHeader _lastHeaderClicked;
        private ListSortDirection _lastDirection;
        private ListView _list;
        public ColumnsSortHelper(ListView list)
        {
            _list = list;
        }

        public void HeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            if (headerClicked != null)
            {
                //Sorting takes place here
                if (_lastHeaderClicked == null)
                {
                    (_list.View as GridView).Columns[0].HeaderTemplate = null;
                }

                // Padding is the filler header to the right of the last column; clicks on it
                // change no sort state.
                if (headerClicked.Role != GridViewColumnHeaderRole.Padding)
                {
                    ListSortDirection direction;
                    if (headerClicked != _lastHeaderClicked)
                    {
                        // On the first click ever, _lastHeaderClicked is null and the result is
                        // Descending, a toggle away from the ascending display-name sort the
                        // dialog sets on load. Later, any header different from the last one
                        // starts Ascending.
                        direction = _lastHeaderClicked != null ? ListSortDirection.Ascending : ListSortDirection.Descending;                        
                    }
                    else
                    {
                        if (_lastDirection == ListSortDirection.Ascending)
                        {
                            direction = ListSortDirection.Descending;
                        }
                        else
                        {
                            direction = ListSortDirection.Ascending;
                        }
                    }

                    // The header text picks the comparer, and any text other than Display Name or
                    // Name falls through to the Type comparers.
                    String header = headerClicked.Column.Header as String;
                    ListCollectionView view = CollectionViewSource.GetDefaultView(_list.ItemsSource) as ListCollectionView;
                    SchemaObjectComparer comparer = null;
                    if (header == "Display Name")
                    {
                        comparer = direction == ListSortDirection.Ascending ? SchemaObjectComparer.ByDisplayNameAscending : SchemaObjectComparer.ByDisplayNameDescending;
                    }
                    else if (header == "Name")
                    {
                        comparer = direction == ListSortDirection.Ascending ? SchemaObjectComparer.ByNameAscending : SchemaObjectComparer.ByNameDescending;
                    }
                    else // Column "Type"
                    {
                        comparer = direction == ListSortDirection.Ascending ? SchemaObjectComparer.ByTypeAscending : SchemaObjectComparer.ByTypeDescending;
                    }
                    // Setting CustomSort re-sorts the view right away. The text-search path set
                    // next is the header with spaces removed, so Display Name becomes DisplayName.
                    view.CustomSort = comparer;


                    //The following code makes the KeyDown events in the list view search with the selected columns props
                    TextSearch.SetTextPath(_list, header.Replace(" ", ""));
                    // The arrow shows the new direction: up for ascending, down for descending,
                    // using templates found from the list's resources.
                    if (direction == ListSortDirection.Ascending)
                    {
                        headerClicked.Column.HeaderTemplate = _list.FindResource("HeaderTemplateArrowUp") as DataTemplate;
                    }
                    else
                    {
                        headerClicked.Column.HeaderTemplate = _list.FindResource("HeaderTemplateArrowDown") as DataTemplate;
                    }

                    // Remove arrow from previously sorted header
                    if (_lastHeaderClicked != null && _lastHeaderClicked != headerClicked)
                    {
                        // Clearing the previous header's template drops its arrow; when the same
                        // header is clicked twice, its template was already replaced above.
                        _lastHeaderClicked.Column.HeaderTemplate = null;
                    }
                    // Recorded only for real column headers, so padding clicks never affect the
                    // next toggle.
                    _lastHeaderClicked = headerClicked;
                    _lastDirection = direction;
                }
            }
        }

    }
}
