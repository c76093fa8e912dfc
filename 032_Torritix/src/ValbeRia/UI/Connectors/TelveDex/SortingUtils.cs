/*
 * Sorts WPF ListViews through the ListCollectionView behind their ItemsSource by assigning a
 * shared IComparer as CustomSort, and swaps the sorted column's header template between up and
 * down arrow resources. InitialSort applies an ascending display-name order and marks column 0
 * with the up arrow. Sort handles a header click and uses the caller's last clicked header and
 * direction, passed by ref, to choose the new direction, then writes both back.
 * SchemaObjectComparer orders attribute and class schema definitions, and PwdAttrDefComparer
 * orders password attribute definitions. Each comparer offers cached singletons for every field
 * and direction it supports.
 */
using Torritix.QuickConnect.Connectors.RalveLia.oimConfiguration;
using Torritix.QuickConnect.UnifiedConnectorModel;
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Torritix.QuickConnect.UI.Connectors.TelveDex
{
    /// <summary>
    /// Contains methods to sort listviews
    /// </summary>
    public class SortingUtils
    {
        /// <summary>
        /// Sorts the given listview in an initial ascending manner of the display name
        /// </summary>
        /// <param name="fElement"></param>
        /// <param name="listView"></param>
        public static void InitialSort(FrameworkElement fElement, ListView listView)
        {
            // Used below as the text-search path for keyboard type-ahead in the list.
            string header = "Display Name";

            // CustomSort exists only on ListCollectionView, so views of other kinds are left
            // unsorted and the method returns silently.
            ListCollectionView lsc = CollectionViewSource.GetDefaultView(listView.ItemsSource) as ListCollectionView;
            if (lsc == null)
            {
                return;
            }
            // DeferRefresh holds back re-sorting until the using block ends, so the view refreshes
            // once with the new comparer.
            using (lsc.DeferRefresh())
            {
                // This comparer orders by DisplayName, and the up-arrow template placed on column
                // 0 matches that ascending order.
                lsc.CustomSort = SchemaObjectComparer.AscendingByDisplayName;
                TextSearch.SetTextPath(listView, header);
                (listView.View as GridView).Columns[0].HeaderTemplate = fElement.FindResource("HeaderTemplateArrowUp") as DataTemplate;
            }
        }

        /// <summary>
        /// Sorts the given listView according to the specified variables.
        /// </summary>
        /// <param name="fElement"></param>
        /// <param name="listView"></param>
        /// <param name="headerClicked"></param>
        /// <param name="lastHeaderClicked"></param>
        /// <param name="lastDirection"></param>
        /// <param name="compareType"></param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "The method expects the listView to be set.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "The method expects the headerClicked to be set.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "Single", Justification = "The method expects the lastHeaderClicked to be null.")]
        public static void Sort(FrameworkElement fElement, ListView listView, 
            GridViewColumnHeader headerClicked, ref GridViewColumnHeader lastHeaderClicked, 
            ref ListSortDirection lastDirection, CompareType compareType)
        {
            //reset header first
            if (lastHeaderClicked == null)
            {
                (listView.View as GridView).Columns[0].HeaderTemplate = null;
            }

            // WPF gives the filler header after the last column the Padding role. Clicks on it
            // change nothing, including the by-ref state.
            if (headerClicked.Role != GridViewColumnHeaderRole.Padding)
            {
                // Direction rules: clicking the same header as last time flips lastDirection, so
                // Descending becomes Ascending and anything else becomes Descending. A new header
                // after an earlier click starts Ascending. A first click with no previous header
                // gives Descending, the opposite of the ascending order InitialSort sets up.
                var dir = (headerClicked != lastHeaderClicked) 
                    ? ((lastHeaderClicked != null) ? ListSortDirection.Ascending : ListSortDirection.Descending) 
                    : ((lastDirection == ListSortDirection.Descending) ? ListSortDirection.Ascending : ListSortDirection.Descending);

                // The column header text becomes the text-search path. A header that is not a
                // string gives null here.
                string header = headerClicked.Column.Header as string;

                IComparer newSort = null;

                // compareType alone chooses the comparer, whichever column was clicked. Any value
                // not listed falls back to ordering by Name.
                switch (compareType)
                {
                    case CompareType.DisplayName:
                        newSort = isAscending(dir) ? SchemaObjectComparer.AscendingByDisplayName : SchemaObjectComparer.DescendingByDisplayName;
                        break;
                    case CompareType.Name:
                        newSort = isAscending(dir) ? SchemaObjectComparer.AscendingByName : SchemaObjectComparer.DescendingByName;
                        break;
                    case CompareType.Type:
                        newSort = isAscending(dir) ? SchemaObjectComparer.AscendingByType : SchemaObjectComparer.DescendingByType;
                        break;
                    case CompareType.ObjectType:
                        newSort = isAscending(dir) ? PwdAttrDefComparer.AscendingByObjectType : PwdAttrDefComparer.DescendingByObjectType;
                        break;
                    case CompareType.Attribute:
                        newSort = isAscending(dir) ? PwdAttrDefComparer.AscendingByAttribute : PwdAttrDefComparer.DescendingByAttribute;
                        break;
                    default:
                        newSort = isAscending(dir) ? SchemaObjectComparer.AscendingByName : SchemaObjectComparer.DescendingByName;
                        break;
                }

                // If the view is not a ListCollectionView, the method returns before updating the
                // header templates or the ref parameters, so the next click sees the old state.
                ListCollectionView lsc = CollectionViewSource.GetDefaultView(listView.ItemsSource) as ListCollectionView;
                if (lsc == null)
                {
                    return;
                }
                // Assigning CustomSort re-sorts the view immediately with the chosen comparer.
                lsc.CustomSort = newSort;
                TextSearch.SetTextPath(listView, header);


                // The arrow template shown on the clicked column follows the direction that was
                // just applied.
                if (isAscending(dir))
                {
                    headerClicked.Column.HeaderTemplate = fElement.FindResource("HeaderTemplateArrowUp") as DataTemplate;
                }
                else
                {
                    headerClicked.Column.HeaderTemplate = fElement.FindResource("HeaderTemplateArrowDown") as DataTemplate;
                }

                // Only the previously sorted column loses its arrow. Clicking the same column
                // again keeps the template just set.
                if (lastHeaderClicked != null && lastHeaderClicked != headerClicked)
                {
                    lastHeaderClicked.Column.HeaderTemplate = null;
                }
                // Writing back through ref lets the next call compare against this header and
                // direction.
                lastHeaderClicked = headerClicked;
                lastDirection = dir;
            }
        }

        private static bool isAscending(ListSortDirection direction)
        {
            return direction == ListSortDirection.Ascending;
        }
    }

    /// <summary>
    /// Non-generic IComparer for ListCollectionView.CustomSort that orders
    /// AttributeSchemaDefinition or ClassSchemaDefinition items by one field in one direction, both
    /// fixed at construction. The constructor is private, so only the six static instances below
    /// exist.
    /// </summary>
    public class SchemaObjectComparer : IComparer
    {
        /// <summary>
        /// Ordinal, case-insensitive comparison, so "Name" and "name" compare equal and ordering
        /// does not depend on culture.
        /// </summary>
        private static readonly StringComparer _comparer = StringComparer.OrdinalIgnoreCase;

         /// <summary>
         /// Shared singletons, one per field and direction, so a sort allocates no new comparer.
         /// </summary>
         private static readonly SchemaObjectComparer _ascendingByName = new SchemaObjectComparer(true, CompareType.Name);
         private static readonly SchemaObjectComparer _descendingByName = new SchemaObjectComparer(false, CompareType.Name);
         private static readonly SchemaObjectComparer _ascendingByDisplayName = new SchemaObjectComparer(true, CompareType.DisplayName);
         private static readonly SchemaObjectComparer _descendingByDisplayName = new SchemaObjectComparer(false, CompareType.DisplayName);
         private static readonly SchemaObjectComparer _ascendingByType = new SchemaObjectComparer(true, CompareType.Type);
         private static readonly SchemaObjectComparer _descendingByType = new SchemaObjectComparer(false, CompareType.Type);

        /// <summary>
        /// _ascending chooses argument order and _type chooses the compared field. Neither changes
        /// after construction.
        /// </summary>
        private readonly bool _ascending;
        private readonly CompareType _type;

        private SchemaObjectComparer(bool ascending, CompareType type) 
        {
            _ascending = ascending;
            _type = type;
        }

        public static SchemaObjectComparer AscendingByName
        {
            get { return _ascendingByName; }
        }

        public static SchemaObjectComparer DescendingByName
        {
            get { return _descendingByName; }
        }

        public static SchemaObjectComparer AscendingByDisplayName
        {
            get { return _ascendingByDisplayName; }
        }

        public static SchemaObjectComparer DescendingByDisplayName
        {
            get { return _descendingByDisplayName; }
        }


        public static SchemaObjectComparer AscendingByType
        {
            get { return _ascendingByType; }
        }

        public static SchemaObjectComparer DescendingByType
        {
            get { return _descendingByType; }
        }

        /// <summary>
        /// Entry point used by the collection view. Identical references, including two nulls,
        /// compare equal.
        /// </summary>
        public int Compare(object x, object y)
        {
            if (x == y)
            {
                return 0;
            }
            // Items are compared only when both have the same schema type. A mixed pair, or any
            // other object, falls through to 0 and is treated as equal.
            if (x is AttributeSchemaDefinition && y is AttributeSchemaDefinition)
            {
                return Compare(x as AttributeSchemaDefinition, y as AttributeSchemaDefinition);
            }

            if (x is ClassSchemaDefinition && y is ClassSchemaDefinition)
            {
                return Compare(x as ClassSchemaDefinition, y as ClassSchemaDefinition);
            }
            return 0;
        }

        public int Compare(AttributeSchemaDefinition x, AttributeSchemaDefinition y)
        {
            if (object.ReferenceEquals(x, y))
            {
                return 0;
            }
            // Descending order is made by swapping the arguments rather than negating the result.
            // For example, "a" vs "b" gives a negative value ascending, and the swapped call gives
            // a positive value descending.
            return _ascending ? InternalCompare(x, y) : InternalCompare(y, x);
        }

        public int Compare(ClassSchemaDefinition x, ClassSchemaDefinition y)
        {
            if (object.ReferenceEquals(x, y))
            {
                return 0;
            }
            return _ascending ? InternalCompare(x, y) : InternalCompare(y, x);
        }

        private int InternalCompare(AttributeSchemaDefinition x, AttributeSchemaDefinition y)
        {
            switch (_type)
            {
                case CompareType.Name:
                    return _comparer.Compare(x.Name, y.Name);
                case CompareType.DisplayName:
                    return _comparer.Compare(x.DisplayName, y.DisplayName);
                case CompareType.Type:
                    // Types are compared by their ToString text, so ordering follows the names
                    // alphabetically, not the enum's numeric values.
                    return _comparer.Compare(x.Type.ToString(), y.Type.ToString());
                default:
                    return 0;
            }
        }

        private int InternalCompare(ClassSchemaDefinition x, ClassSchemaDefinition y)
        {
            switch (_type)
            {
                case CompareType.Name:
                    return _comparer.Compare(x.Name, y.Name);
                case CompareType.DisplayName:
                    return _comparer.Compare(x.DisplayName, y.DisplayName);
                // Class definitions have no type field here, so a Type sort leaves them all equal
                // and does not reorder them.
                case CompareType.Type:
                default:
                    return 0;
            }
        }
    }

    /// <summary>
    /// Counterpart of SchemaObjectComparer for PwdAttrDef rows. It orders them by ObjectType or
    /// Attribute, case-insensitively, through four cached singletons.
    /// </summary>
    public class PwdAttrDefComparer : IComparer
    {
        private static readonly StringComparer _comparer = StringComparer.OrdinalIgnoreCase;

        private static readonly PwdAttrDefComparer _ascendingByObjectType = new PwdAttrDefComparer(true, CompareType.ObjectType);
        private static readonly PwdAttrDefComparer _descendingByObjectType = new PwdAttrDefComparer(false, CompareType.ObjectType);
        private static readonly PwdAttrDefComparer _ascendingByAttribute = new PwdAttrDefComparer(true, CompareType.Attribute);
        private static readonly PwdAttrDefComparer _descendingByAttribute = new PwdAttrDefComparer(false, CompareType.Attribute);

        private readonly bool _ascending;
        private readonly CompareType _type;

        private PwdAttrDefComparer(bool ascending, CompareType type)
        {
            _ascending = ascending;
            _type = type;
        }

        public static PwdAttrDefComparer AscendingByObjectType
        {
            get { return _ascendingByObjectType; }
        }

        public static PwdAttrDefComparer DescendingByObjectType
        {
            get { return _descendingByObjectType; }
        }

        public static PwdAttrDefComparer AscendingByAttribute
        {
            get { return _ascendingByAttribute; }
        }

        public static PwdAttrDefComparer DescendingByAttribute
        {
            get { return _descendingByAttribute; }
        }
        

        /// <summary>
        /// Arguments are cast with as, so any object that is not a PwdAttrDef reaches the typed
        /// overload as null.
        /// </summary>
        public int Compare(object x, object y)
        {
            if (x == y)
            {
                return 0;
            }
            return Compare(x as PwdAttrDef, y as PwdAttrDef);
        }

        public int Compare(PwdAttrDef x, PwdAttrDef y)
        {
            if (object.ReferenceEquals(x, y))
            {
                return 0;
            }
            // As in SchemaObjectComparer, swapping the arguments gives the descending order.
            // Unknown compare types return 0 and keep items unordered.
            return _ascending ? InternalCompare(x, y) : InternalCompare(y, x);
        }

        private int InternalCompare(PwdAttrDef x, PwdAttrDef y)
        {
            switch (_type)
            {
                case CompareType.ObjectType:
                    return _comparer.Compare(x.ObjectType, y.ObjectType);
                case CompareType.Attribute:
                    return _comparer.Compare(x.Attribute, y.Attribute);
                default:
                    return 0;
            }
        }
    }

}
