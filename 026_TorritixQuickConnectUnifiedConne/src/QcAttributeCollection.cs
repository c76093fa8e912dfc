/*
 * Keeps attributes keyed by name, case-insensitively, so each name maps to at most one QcAttribute
 * and adding a second one with the same name replaces the first. The typed Add overloads build a
 * QcAttribute and go through the same replacing Add. The typed getters look the name up and return
 * a default when it is absent instead of throwing. Membership and removal by instance compare
 * references against the entry stored under that instance's name.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Torritix.QuickConnect.UnifiedConnectorModel
{
    public class QcAttributeCollection : ICollection<QcAttribute>
    {
        //
        // There can only be one attribute with a given name. This dictionary enforce that constraint with String.OrdinalIgnoreCase comparer.
        // Using the dictionary internally also optimizes the lookup by name method.
        //
        private readonly IDictionary<string, QcAttribute> attrs = new Dictionary<string, QcAttribute>(StringComparer.OrdinalIgnoreCase);

        public QcAttributeCollection()
        {
        }

        public void Add(QcAttribute attribute)
        {
            if (attribute == null)
            {
                throw new ArgumentNullException("attribute");
            }

            // Indexer assignment overwrites instead of throwing on a duplicate, and a null Name
            // throws ArgumentNullException from the dictionary. For names differing only in case,
            // e.g. "Mail" then "MAIL", the key keeps "Mail" while the value becomes the newer
            // attribute.
            attrs[attribute.Name] = attribute;
        }

        /// <summary>
        /// Adds in enumeration order, so the last of several same-named attributes wins. A null
        /// element throws after the earlier items have already been added.
        /// </summary>
        public void AddRange(IEnumerable<QcAttribute> attributes)
        {
            foreach (var attr in attributes)
            {
                Add(attr);
            }
        }

        public void Add(string name, string value)
        {
            Add(new QcAttribute(name, value));
        }

        public void Add(string name, bool value)
        {
            Add(new QcAttribute(name, value));
        }

        public void Add(string name, int value)
        {
            Add(new QcAttribute(name, value));
        }

        public void Add(string name, long value)
        {
            Add(new QcAttribute(name, value));
        }

        public void Add(string name, DateTime value)
        {
            Add(new QcAttribute(name, value));
        }

        public void Add(string name, byte[] value)
        {
            Add(new QcAttribute(name, value));
        }

        public void Add(string name, Guid value)
        {
            Add(new QcAttribute(name, value));
        }

        public void Clear()
        {
            attrs.Clear();
        }

        public bool Contains(string name)
        {
            return attrs.ContainsKey(name);
        }

        /// <summary>
        /// Equal content is not enough: this returns true only when the entry stored under the
        /// item's name is this very instance, so a fresh but identical attribute is not contained.
        /// </summary>
        bool ICollection<QcAttribute>.Contains(QcAttribute item)
        {
            if (item == null)
            {
                return false;
            }

            var attr = this[item.Name];
            if (attr == null)
            {
                return false;
            }

            return ReferenceEquals(attr, item);
        }

        /// <summary>
        /// The target keeps its own entries and receives each of ours through its Add, so any
        /// same-named entries there are replaced.
        /// </summary>
        public void CopyTo(QcAttributeCollection collection)
        {
            foreach (var value in attrs.Values)
            {
                collection.Add(value);
            }
        }

        public void CopyTo(QcAttribute[] array, int arrayIndex)
        {
            attrs.Values.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return attrs.Count; }
        }

        public IEnumerator<QcAttribute> GetEnumerator()
        {
            return attrs.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// A missing name yields null rather than an exception, because TryGetValue leaves the out
        /// variable at its default; a null name still throws from the dictionary.
        /// </summary>
        public QcAttribute this[string name]
        {
            get
            {
                QcAttribute attr;
                attrs.TryGetValue(name, out attr);
                return attr;
            }
        }

        /// <summary>
        /// Removes by name only when the stored entry is this same instance, so a different
        /// attribute with the same name leaves the collection unchanged.
        /// </summary>
        bool ICollection<QcAttribute>.Remove(QcAttribute item)
        {
            if (!((ICollection<QcAttribute>)this).Contains(item))
            {
                return false;
            }

            return Remove(item.Name);
        }

        /// <summary>
        /// These getters map a missing name to a default: null here, then false, 0, 0L,
        /// DateTime.MinValue, Internal.EmptyArray&lt;byte&gt;.Instance and Guid.Empty. A present
        /// attribute of another type is passed to its own getter unchanged.
        /// </summary>
        public string GetStringValue(string name)
        {
            var attr = this[name];
            return attr != null ? attr.GetStringValue() : null;
        }

        public bool GetBooleanValue(string name)
        {
            var attr = this[name];
            return attr != null && attr.GetBooleanValue();
        }

        public int GetIntegerValue(string name)
        {
            var attr = this[name];
            return attr != null ? attr.GetIntegerValue() : 0;
        }

        public long GetLargeIntegerValue(string name)
        {
            var attr = this[name];
            return attr != null ? attr.GetLargeIntegerValue() : 0;
        }

        public DateTime GetDateTimeValue(string name)
        {
            var attr = this[name];
            return attr != null ? attr.GetDateTimeValue() : DateTime.MinValue;
        }

        public byte[] GetBinaryValue(string name)
        {
            var attr = this[name];
            return attr != null ? attr.GetBinaryValue() : Internal.EmptyArray<byte>.Instance;
        }

        public Guid GetGuidValue(string name)
        {
            var attr = this[name];
            return attr != null ? attr.GetGuidValue() : Guid.Empty;
        }

        public bool Remove(string name)
        {
            return attrs.Remove(name);
        }

        /// <summary>
        /// Names come from the dictionary keys, so each carries the casing of the first attribute
        /// stored under it.
        /// </summary>
        public QcAttributeNameCollection GetAttributeNames()
        {
            var result = new QcAttributeNameCollection();
            result.AddRange(attrs.Keys);
            return result;
        }
    }
}
