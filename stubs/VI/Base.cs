// Stand-in for the identity-manager client library's VI.Base namespace (value bag, multi-value
// strings, display provider). Written from the calls part 017 makes; not the vendor's code.
using System;
using System.Collections.Generic;
using VI.DB;

namespace VI.Base
{
    /// <summary>An object that can tell its display text.</summary>
    public interface IValueProvider
    {
        string Display { get; }
    }

    /// <summary>Queued column values, written to an object in one step.</summary>
    public class PropertyBag
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public void PutValue(string name, object value) { _values[name] = value; }

        public object GetValue(string name)
        {
            object v;
            return _values.TryGetValue(name, out v) ? v : null;
        }

        public ICollection<string> Keys { get { return _values.Keys; } }

        /// <summary>Sets every queued value as the column's new value; unknown columns throw when strict.</summary>
        public void ChangeObject(ISingleDbObject target, bool strict)
        {
            foreach (var pair in _values)
            {
                if (!target.Columns.Contains(pair.Key))
                {
                    if (strict) throw new ArgumentException("Column '" + pair.Key + "' does not exist in table '" + target.Tablename + "'.");
                    continue;
                }
                target.Columns[pair.Key].NewValue = pair.Value;
            }
        }
    }

    /// <summary>Several values kept in one string, separated by a line feed (char 7).</summary>
    public class MultiValueProperty
    {
        public const char Separator = '\u0007';
        private readonly List<string> _values = new List<string>();

        public MultiValueProperty() { }

        public MultiValueProperty(string value)
        {
            if (!string.IsNullOrEmpty(value)) _values.AddRange(value.Split(Separator));
        }

        public void Add(string value) { _values.Add(value ?? string.Empty); }

        public int Count { get { return _values.Count; } }

        public string this[int index] { get { return _values[index]; } }

        public string[] ToArray() { return _values.ToArray(); }

        public string Value { get { return string.Join(Separator.ToString(), _values); } }
    }
}
