using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.Enums;

namespace Torritix.QuickConnect.UI
{
    /// <summary>
    /// Gives a search list cell its value: the row item's value for the column's descriptor (the
    /// converter parameter).
    /// </summary>
    public class OperationPropertyToGridCellValueConverter<TItem> : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var item = value as IItemWithView<TItem>;
            var descriptor = parameter as QcPropertyDescriptor;
            return item == null || descriptor == null ? null : item.GetValue(descriptor);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Orders search list rows by one column's values: as text, case ignored; empty values first
    /// when ascending.
    /// </summary>
    public class ItemsSorter<TItem> : IComparer
    {
        private readonly QcPropertyDescriptor _descriptor;
        private readonly SortType _direction;

        public ItemsSorter(QcPropertyDescriptor descriptor, SortType direction)
        {
            _descriptor = descriptor;
            _direction = direction;
        }

        public int Compare(object x, object y)
        {
            int result = string.Compare(GetText(x), GetText(y), StringComparison.CurrentCultureIgnoreCase);
            return _direction == SortType.Descending ? -result : result;
        }

        private string GetText(object row)
        {
            var item = row as IItemWithView<TItem>;
            var value = item == null ? null : item.GetValue(_descriptor);
            return value == null ? string.Empty : value.ToString();
        }
    }

    /// <summary>
    /// Equality given by a function. Without a hash function every item hashes alike, so lookups
    /// always fall to the equality function.
    /// </summary>
    public class FuncEqualityComparer<T> : IEqualityComparer<T>
    {
        private readonly Func<T, T, bool> _equals;
        private readonly Func<T, int> _hash;

        public FuncEqualityComparer(Func<T, T, bool> equals)
            : this(equals, null)
        {
        }

        public FuncEqualityComparer(Func<T, T, bool> equals, Func<T, int> hash)
        {
            _equals = equals;
            _hash = hash;
        }

        public bool Equals(T x, T y)
        {
            return _equals(x, y);
        }

        public int GetHashCode(T obj)
        {
            return _hash == null ? 0 : _hash(obj);
        }
    }

    /// <summary>
    /// Text cell of a search list; its own type lets UI tests find the cells.
    /// </summary>
    public class TextBlockForAutotests : TextBlock
    {
    }
}
