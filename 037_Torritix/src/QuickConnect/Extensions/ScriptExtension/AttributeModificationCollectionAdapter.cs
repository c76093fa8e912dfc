/*
 * Wraps a QcAttributeModificationCollection so a script can read and write it like a name-keyed
 * dictionary. Reads return an attribute's last value, or null when the name is absent or has no
 * values. Every write goes through Add with a Replace modification, typed by AdaptersHelper from
 * the first value. The collection reference is stored as given, so writes change the caller's
 * request directly. DeprovisionRequestAdapter and UpdateRequestAdapter build on this type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Extensions.ScriptExtension
{
    /// <summary>
    /// This class provides a simple IDictionary representation for PowerShell extension.
    /// </summary>
    public class AttributeModificationCollectionAdapter : IEnumerable
    {
        private readonly QcAttributeModificationCollection attributes;

        public AttributeModificationCollectionAdapter(QcAttributeModificationCollection attributes)
        {
            this.attributes = attributes;
        }

        public bool Contains(string item)
        {
            return attributes.Contains(item);
        }
        public int Count
        {
            get
            {
                return attributes.Count;
            }
        }
        /// <summary>
        /// The getter returns b for values [a, b]. Assigning null adds a Replace with no values and
        /// the default type, which clears the attribute. Any other value becomes a single-value
        /// Replace; an unsupported value type throws before anything is added.
        /// </summary>
        public object this[string name]
        {
            get
            {
                QcAttribute attr = attributes[name];
                if (attr == null)
                {
                    return null;
                }
                return GetAttributeValue(attr);
            }
            set
            {
                if (value == null)
                {
                    attributes.Add(new QcAttributeModification(name, default(QcAttributeType), new object[0], QcAttributeOperation.Replace));
                }
                else
                {
                    attributes.Add(new QcAttributeModification(name, AdaptersHelper.GetTypeByAttrObject(value), new[] { value }, QcAttributeOperation.Replace));
                }
            }
        }
        public ICollection GetValues(string name)
        {
            QcAttribute attr = attributes[name];
            if (attr == null)
            {
                return null;
            }
            return attr.Values;
        }
        /// <summary>
        /// Values are copied to an array, and the type is taken from the first element only, so a
        /// mixed list like ["x", 5] is tagged String. A null or empty collection produces a Replace
        /// with no values.
        /// </summary>
        public void SetValues(string name, ICollection values)
        {
            QcAttribute attr = attributes[name];
            if (values != null && values.Count > 0)
            {
                object[] newValues = new object[values.Count];
                values.CopyTo(newValues, 0);
                QcAttributeType type = AdaptersHelper.GetTypeByAttrObject(newValues[0]);
                // add new or replace old attribute
                attributes.Add(new QcAttributeModification(name, type, newValues, QcAttributeOperation.Replace));
            }
            else
            {
                // values is empty - just create modification with empty values
                attributes.Add(new QcAttributeModification(name, default(QcAttributeType), new object[0], QcAttributeOperation.Replace));
            }
        }

        public void Remove(string name)
        {
            // Do nothing if there is no matching attribute with specified name
            if (!string.IsNullOrEmpty(name) && attributes.Contains(name))
            {
                attributes.Remove(name);
            }
        }
        /// <summary>
        /// Enumerates the attributes as name/last value pairs
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            foreach (QcAttribute attr in attributes)
            {
                yield return new KeyValuePair<string, object>(attr.Name, GetAttributeValue(attr));
            }
        }

        /// <summary>
        /// Count &lt;= 0 guards the index; otherwise the last element is returned, so for three
        /// values index 2 is read.
        /// </summary>
        private object GetAttributeValue(QcAttribute attr)
        {
            if (attr.Values.Count <= 0)
            {
                return null;
            }
            return attr.Values[attr.Values.Count - 1];
        }
    }
}
