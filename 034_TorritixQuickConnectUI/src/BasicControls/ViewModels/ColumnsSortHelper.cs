/*
 * Sorts a ListView when a GridView column header is clicked and keeps one arrow indicator on the
 * sorted column. ColumnsSortHelper remembers the last clicked header and its direction. From the
 * header text it picks one of six shared SchemaObjectComparer instances and sets it as CustomSort
 * on the default view of the list's ItemsSource. It also points TextSearch at the matching
 * property, so type-to-find follows the sorted column. SchemaObjectComparer implements both the
 * generic and non-generic compare and equality interfaces by routing to per-key subclasses for
 * name, display name and attribute type, and it produces descending order by swapping arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.UI.BasicControls.ViewModels
{
    /// <summary>
    /// Sort state is held per instance, so each ListView needs its own helper.
    /// </summary>
    class ColumnsSortHelper
    {
        /// <summary>
        /// Stays null until the first non-padding header click. While it is null it also marks the
        /// first click, both for clearing the first column's arrow and for choosing the starting
        /// direction.
        /// </summary>
        private GridViewColumnHeader _lastHeaderClicked = null;
        private ListSortDirection _lastDirection;
        private ListView _list;

        public ColumnsSortHelper(ListView list)
        {
            _list = list;
        }

        public void HeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            // A click that did not come from a column header leaves all state unchanged.
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;

            if (null != headerClicked)
            {
                // Remove arrow from first column Header
                if (_lastHeaderClicked == null)
                    (_list.View as GridView).Columns[0].HeaderTemplate = null;

                // The padding header fills the space right of the last column and has no column to
                // sort. The first column's arrow is still cleared above for such a click, because
                // that check runs earlier.
                if (headerClicked.Role != GridViewColumnHeaderRole.Padding)
                {
                    ListSortDirection direction;

                    // A header other than the last one starts Descending on the very first sort
                    // and Ascending after that, and clicking the same header toggles. For example,
                    // clicking Name first gives Descending, Name again gives Ascending, and then
                    // Display Name gives Ascending.
                    if (headerClicked != _lastHeaderClicked)
                        direction = (_lastHeaderClicked == null) ? ListSortDirection.Descending : ListSortDirection.Ascending;
                    else
                    {
                        if (_lastDirection == ListSortDirection.Ascending)
                            direction = ListSortDirection.Descending;
                        else
                            direction = ListSortDirection.Ascending;
                    }

                    // The header text chooses the sort key, so renaming a column header changes
                    // which comparer is used.
                    String sortColumnBy = headerClicked.Column.Header as String;

                    var view = System.Windows.Data.CollectionViewSource.GetDefaultView(_list.ItemsSource) as System.Windows.Data.ListCollectionView;
                    SchemaObjectComparer comparer = null;
                    // Only the exact texts Display Name and Name are recognised, and every other
                    // header text sorts by attribute type.
                    if (sortColumnBy == "Display Name")
                        comparer = (direction == ListSortDirection.Ascending) ? SchemaObjectComparer.ByDisplayNameAscending : SchemaObjectComparer.ByDisplayNameDescending;
                    else if (sortColumnBy == "Name")
                        comparer = (direction == ListSortDirection.Ascending) ? SchemaObjectComparer.ByNameAscending : SchemaObjectComparer.ByNameDescending;
                    else
                        comparer = (direction == ListSortDirection.Ascending) ? SchemaObjectComparer.ByTypeAscending : SchemaObjectComparer.ByTypeDescending;
                    // Assigning CustomSort re-sorts the view with the chosen comparer.
                    view.CustomSort = comparer;
                    
                    //Defining the content for the TextPath of TextSearch attached property. 
                    //It needs to be set for the ListView control to be able to lookup-by-typing.
                    System.Windows.Controls.TextSearch.SetTextPath(_list, sortColumnBy.Replace(" ", ""));

                    // Make arrow direction indicator visible

                    if (direction == ListSortDirection.Ascending)
                        headerClicked.Column.HeaderTemplate = _list.TryFindResource("HeaderTemplateArrowUp") as DataTemplate;
                    else
                        headerClicked.Column.HeaderTemplate = _list.TryFindResource("HeaderTemplateArrowDown") as DataTemplate;

                    // Remove arrow from previously sorted header 
                    if (_lastHeaderClicked != null && _lastHeaderClicked != headerClicked)
                        _lastHeaderClicked.Column.HeaderTemplate = null;


                    // Recorded only after a real sort, so padding clicks do not affect the next
                    // choice of direction.
                    _lastHeaderClicked = headerClicked;
                    _lastDirection = direction;
                }
            }
        }
    }

    #region SchemaObjectComparer

    /// <summary>
    /// Each instance sorts by one key in one direction. The private subclasses supply the key, and
    /// the direction is fixed when the shared instances are built.
    /// </summary>
    public abstract class SchemaObjectComparer : System.Collections.IComparer, System.Collections.IEqualityComparer,
                                        System.Collections.Generic.IComparer<SchemaDefinitionBase>,
                                        System.Collections.Generic.IEqualityComparer<SchemaDefinitionBase>
    {
        /// <summary>
        /// Case-insensitive ordinal comparison shared by all subclasses, so values differing only
        /// in case compare and sort as equal.
        /// </summary>
        protected static StringComparer comparer = StringComparer.OrdinalIgnoreCase;

        private static SchemaObjectComparer byNameAscending = new ByNameComparer();
        private static SchemaObjectComparer byDisplayNameAscending = new ByDisplayNameComparer();
        /// <summary>
        /// The shared instances set direction through object initializers. The nested subclasses
        /// may do this because the field is private to the enclosing class.
        /// </summary>
        private static SchemaObjectComparer byNameDescending = new ByNameComparer()
        {
            direction = ListSortDirection.Descending
        };
        private static SchemaObjectComparer byDisplayNameDescending = new ByDisplayNameComparer()
        {
            direction = ListSortDirection.Descending
        };
        private static SchemaObjectComparer byTypeAscending = new ByTypeComparer();
        private static SchemaObjectComparer byTypeDescending = new ByTypeComparer()
        {
            direction = ListSortDirection.Descending
        };

        /// <summary>
        /// Used only by Compare; Equals and GetHashCode ignore direction.
        /// </summary>
        private ListSortDirection direction = ListSortDirection.Ascending;

        public static SchemaObjectComparer ByNameAscending
        {
            get { return byNameAscending; }
        }

        public static SchemaObjectComparer ByDisplayNameAscending
        {
            get { return byDisplayNameAscending; }
        }
        public static SchemaObjectComparer ByNameDescending
        {
            get { return byNameDescending; }
        }

        public static SchemaObjectComparer ByDisplayNameDescending
        {
            get { return byDisplayNameDescending; }
        }

        public static SchemaObjectComparer ByTypeAscending
        {
            get { return byTypeAscending; }
        }

        public static SchemaObjectComparer ByTypeDescending
        {
            get { return byTypeDescending; }
        }

        public int Compare(Object x, Object y)
        {
            // Identical references, including two nulls, compare as equal before any cast. Any
            // other argument that is not a SchemaDefinitionBase reaches the typed overload as
            // null.
            if (ReferenceEquals(x, y)) return 0;
            return Compare(x as SchemaDefinitionBase, y as SchemaDefinitionBase);
        }

        bool System.Collections.IEqualityComparer.Equals(Object x, Object y)
        {
            if (ReferenceEquals(x, y)) return true;
            return Equals(x as SchemaDefinitionBase, y as SchemaDefinitionBase);
        }

        public int GetHashCode(Object obj)
        {
            // An object that is not a schema is passed on as null.
            return GetHashCode(obj as SchemaDefinitionBase);
        }

        public int Compare(SchemaDefinitionBase x, SchemaDefinitionBase y)
        {
            if (ReferenceEquals(x, y)) return 0;
            // Descending swaps the arguments instead of negating the result, so subclasses
            // implement only ascending order.
            if (direction == ListSortDirection.Ascending)
                return CompareInternal(x, y);
            else
                return CompareInternal(y, x);
        }

        public bool Equals(SchemaDefinitionBase x, SchemaDefinitionBase y)
        {
            if (ReferenceEquals(x, y)) return true;
            return EqualsInternal(x, y);
        }

        protected abstract int CompareInternal(SchemaDefinitionBase x, SchemaDefinitionBase y);
        protected abstract bool EqualsInternal(SchemaDefinitionBase x, SchemaDefinitionBase y);
        public abstract int GetHashCode(SchemaDefinitionBase obj);

        private class ByTypeComparer : SchemaObjectComparer
        {
            protected override int CompareInternal(SchemaDefinitionBase x, SchemaDefinitionBase y)
            {
                // A pair that is not two attributes compares as 0, so only attributes are ordered
                // by their type text.
                if ((x is AttributeSchemaDefinition) && (y is AttributeSchemaDefinition))
                    return comparer.Compare(((x as AttributeSchemaDefinition).Type).ToString(), ((y as AttributeSchemaDefinition).Type).ToString());
                else
                    return 0;
            }

            protected override bool EqualsInternal(SchemaDefinitionBase x, SchemaDefinitionBase y)
            {
                // Unlike ordering, equality is false when either side is not an attribute.
                return (x is AttributeSchemaDefinition) && (y is AttributeSchemaDefinition) &&
                       (comparer.Equals(((x as AttributeSchemaDefinition).Type).ToString(), ((y as AttributeSchemaDefinition).Type).ToString()));
            }

            public override int GetHashCode(SchemaDefinitionBase obj)
            {
                // Attributes hash by the same Type text that equality uses.
                var attribute = obj as AttributeSchemaDefinition;
                // A non-attribute goes to StringComparer's object overload.
                return attribute != null ? comparer.GetHashCode(attribute.Type.ToString()) : comparer.GetHashCode(obj);
            }
        }

        // Comparer classes	
        private class ByNameComparer : SchemaObjectComparer
        {
            protected override int CompareInternal(SchemaDefinitionBase x, SchemaDefinitionBase y)
            {
                // Ordering uses Name alone, so two schemas whose names differ only in case tie.
                return comparer.Compare(x.Name, y.Name);
            }

            protected override bool EqualsInternal(SchemaDefinitionBase x, SchemaDefinitionBase y)
            {
                return comparer.Equals(x.Name, y.Name);
            }

            public override int GetHashCode(SchemaDefinitionBase obj)
            {
                return comparer.GetHashCode(obj.Name);
            }
        }

        private class ByDisplayNameComparer : SchemaObjectComparer
        {
            protected override int CompareInternal(SchemaDefinitionBase x, SchemaDefinitionBase y)
            {
                return comparer.Compare(x.DisplayName, y.DisplayName);
            }

            protected override bool EqualsInternal(SchemaDefinitionBase x, SchemaDefinitionBase y)
            {
                return comparer.Equals(x.DisplayName, y.DisplayName);
            }

            public override int GetHashCode(SchemaDefinitionBase obj)
            {
                return comparer.GetHashCode(obj.DisplayName);
            }
        }
    }

    #endregion SchemaObjectComparer
}
