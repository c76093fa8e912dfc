/*
 * Wraps a QcAttributeCollection so a script can use it like a name-keyed dictionary. Lookups
 * return an attribute's last value, or null when the name is missing or holds no values. Writes
 * add a whole QcAttribute whose type comes from AdaptersHelper. The collection is held by
 * reference, so writes land directly in the wrapped entry or create request. SystemEntryAdapter
 * and ProvisionRequestAdapter expose it with extra properties.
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
    public class AttributesCollectionAdapter : IEnumerable
    {
        private readonly QcAttributeCollection attributes;

        public AttributesCollectionAdapter(QcAttributeCollection attributes)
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
        /// A null assignment stores an attribute with no values and the default type, which reads
        /// back as null. Any other value is stored as a one-element attribute; an unsupported type
        /// throws ArgumentException and leaves the collection unchanged.
        /// </summary>
        public object this[string name]
        {
            get
            {
                QcAttribute attr = attributes[name];
                if(attr == null)
                {
                    return null;
                }
                return GetAttributeValue(attr);
            }
            set
            {
                if(value == null)
                {
                    attributes.Add(new QcAttribute(name, default(QcAttributeType), new object[0]));
                }
                else
                {
                    attributes.Add(new QcAttribute(name, AdaptersHelper.GetTypeByAttrObject(value), new[] { value }));
                }
            }
        }
        /// <summary>
        /// Unlike the indexer, this returns every value rather than just the last one, and returns
        /// null only when the name is absent.
        /// </summary>
        public ICollection GetValues(string name)
        {
            QcAttribute attr = attributes[name];
            if(attr == null)
            {
                return null;
            }
            return attr.Values;
        }
        /// <summary>
        /// The type tag comes from the first copied value, so values [1, 2L] are tagged Integer.
        /// </summary>
        public void SetValues(string name, ICollection values)
        {
            QcAttribute attr = attributes[name];
            if(values != null && values.Count > 0)
            {
                object[] newValues= new object[values.Count];
                values.CopyTo(newValues, 0);
                QcAttributeType type = AdaptersHelper.GetTypeByAttrObject(newValues[0]);
                // add new or replace old attribute
                attributes.Add(new QcAttribute(name, type, newValues));
            }
            else
            {
                // values is empty - just create attribute with empty values
                attributes.Add(new QcAttribute(name, default(QcAttributeType), new object[0]));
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
            foreach(QcAttribute attr in attributes)
            {
                yield return new KeyValuePair<string, object>(attr.Name, GetAttributeValue(attr));
            }
        }

        /// <summary>
        /// The indexer and the enumerator both use this, so they agree on the last-value rule.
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
