/*
 * Stores QcAttributeModification objects keyed by name, case-insensitively, with the same rules as
 * QcAttributeCollection. Adding a second modification with the same name replaces the first.
 * Contains and Remove by instance compare references, and the typed getters return a default when
 * the name is missing.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Torritix.QuickConnect.UnifiedConnectorModel
{
    public class QcAttributeModificationCollection : ICollection<QcAttributeModification>
    {
        // There can only be one attribute with a given name. This dictionary enforce that constraint with String.OrdinalIgnoreCase comparer.
        // Using the dictionary internally also optimizes the lookup by name method.
        private readonly IDictionary<string, QcAttributeModification> attrs = new Dictionary<string, QcAttributeModification>(StringComparer.OrdinalIgnoreCase);

        public QcAttributeModificationCollection()
        {
        }

        public void Add(QcAttributeModification attribute)
        {
            if (attribute == null)
            {
                throw new ArgumentNullException("attribute");
            }

            // Replaces any modification already held under the same name regardless of its
            // Operation, so two operations on one attribute name cannot coexist in this
            // collection.
            attrs[attribute.Name] = attribute;
        }

        /// <summary>
        /// Adds in enumeration order, so the last of several same-named modifications is kept; a
        /// null element throws after the earlier ones are in.
        /// </summary>
        public void AddRange(IEnumerable<QcAttributeModification> attributes)
        {
            foreach (var attr in attributes)
            {
                Add(attr);
            }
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
        /// True only when the stored entry under the item's name is the same instance, not merely
        /// an equal-looking modification.
        /// </summary>
        bool ICollection<QcAttributeModification>.Contains(QcAttributeModification item)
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
        /// Feeds each entry through the target's Add, replacing same-named entries already in the
        /// target.
        /// </summary>
        public void CopyTo(QcAttributeModificationCollection collection)
        {
            foreach (var value in attrs.Values)
            {
                collection.Add(value);
            }
        }

        public void CopyTo(QcAttributeModification[] array, int arrayIndex)
        {
            attrs.Values.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return attrs.Count; }
        }

        public IEnumerator<QcAttributeModification> GetEnumerator()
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
        /// Returns null for a missing name instead of throwing; a null name throws from the
        /// dictionary.
        /// </summary>
        public QcAttributeModification this[string name]
        {
            get
            {
                QcAttributeModification attr;
                attrs.TryGetValue(name, out attr);
                return attr;
            }
        }

        /// <summary>
        /// Removes by name only when the stored entry is this exact instance.
        /// </summary>
        bool ICollection<QcAttributeModification>.Remove(QcAttributeModification item)
        {
            if (!((ICollection<QcAttributeModification>)this).Contains(item))
            {
                return false;
            }

            return Remove(item.Name);
        }

        #region Getter methods

        /// <summary>
        /// Reads the modification's values through QcAttribute's getters and ignores Operation.
        /// Missing names map to null, false, 0, 0L, DateTime.MinValue,
        /// Internal.EmptyArray&lt;byte&gt;.Instance or Guid.Empty.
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

        #endregion

        public bool Remove(string name)
        {
            return attrs.Remove(name);
        }

        /// <summary>
        /// Names come from the dictionary keys, with the casing of the first modification stored
        /// under each name.
        /// </summary>
        public QcAttributeNameCollection GetAttributeNames()
        {
            var result = new QcAttributeNameCollection();
            result.AddRange(attrs.Keys);
            return result;
        }
    }
}
