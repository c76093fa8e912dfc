using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torritix.QuickConnect.Connectors.RalveLia.oimConfiguration
{
    [Serializable()]
    public class PwdAttrDefCollection : IEnumerable<PwdAttrDef>
    {
        private readonly Dictionary<string, PwdAttrDef> _collection;

        public PwdAttrDefCollection()
        {
            // Keys compare ignoring case, so "User" and "user" name the same object type and only
            // one definition is kept for both.
            _collection = new Dictionary<string, PwdAttrDef>(StringComparer.OrdinalIgnoreCase);
        }


        /// <summary>
        /// Adds/replaces the object type and attribute to the collection
        /// </summary>
        /// <param name="pwdAttrDef"></param>
        public void Add(PwdAttrDef pwdAttrDef)
        {
            // Null or incomplete definitions are dropped silently rather than rejected with an
            // exception.
            if (pwdAttrDef == null || !pwdAttrDef.IsValid())
            {
                return;
            }
            // Indexer assignment replaces any existing definition for the object type; the stored
            // object is the caller's instance, not a clone.
            _collection[pwdAttrDef.ObjectType] = pwdAttrDef;
        }

        /// <summary>
        /// Adds/replaces the object type and attribute to the collection
        /// </summary>
        /// <param name="objectType"></param>
        /// <param name="attribute"></param>
        public void Add(string objectType, string attribute)
        {
            var pwdAttrDef = new PwdAttrDef
            {
                ObjectType = objectType,
                Attribute = attribute,
            };
            // An empty object type or attribute leaves the collection unchanged.
            if (!pwdAttrDef.IsValid())
            {
                return;
            }
            _collection[pwdAttrDef.ObjectType] = pwdAttrDef;
        }

        /// <summary>
        /// Removes an object type from the collection
        /// </summary>
        /// <param name="objectType">The object type to remove</param>
        /// <returns>Returns true if removed successfully, otherwise false</returns>
        public bool Remove(string objectType)
        {
            // Guards the dictionary, which throws on a null key; an empty name is also treated as
            // not found.
            if (string.IsNullOrEmpty(objectType))
            {
                return false;
            }

            return _collection.Remove(objectType);
        }

        /// <summary>
        /// Gets the attribute for the given object type from this collection
        /// </summary>
        /// <param name="objectType"></param>
        /// <returns></returns>
        public string GetAttributeForClass(string objectType)
        {
            // Guards the dictionary lookup, which throws on a null key; a missing entry likewise
            // yields null.
            if (objectType == null)
            {
                return null;
            }
            PwdAttrDef tmp;
            return !_collection.TryGetValue(objectType, out tmp) ? null : tmp.Attribute;
        }


        public int Count
        {
            get
            {
                return _collection.Count;
            }
        }

        IEnumerator<PwdAttrDef> IEnumerable<PwdAttrDef>.GetEnumerator()
        {
            // Order follows the dictionary's value order, which is not guaranteed to be insertion
            // or sorted order.
            return _collection.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _collection.Values.GetEnumerator();
        }

        // XML serialization support


        /// <summary>
        /// Returns this object as pretty-printed XML.
        /// </summary>
        /// <returns></returns>
        public string ToXmlString()
        {
            // Serializes the current values into a fresh container array; the definitions
            // themselves are shared, not cloned.
            var xmlContainer = new XmlPwdAttributeDefCollection
            {
                PwdAttrDefs = new List<PwdAttrDef>(_collection.Values).ToArray()
            };
            return xmlContainer.ToXmlString();
        }

        /// <summary>
        /// Creates a PwdAttrDefCollection from the given XML string.
        /// </summary>
        /// <param name="xml"></param>
        /// <returns>A PwdAttrDefCollection, empty if the XML holds no definitions</returns>
        public static PwdAttrDefCollection FromXmlString(string xml)
        {
            var emptyCollection = new PwdAttrDefCollection();
            // Null or empty XML yields an empty collection instead of reaching the deserializer.
            if (string.IsNullOrEmpty(xml))
            {
                return emptyCollection;
            }
            // Malformed XML makes the deserializer throw; a root of another type gives null, which
            // FromXmlObject turns into an empty collection.
            var xmlContainer = XmlPwdAttributeDefCollection.FromXmlString(xml);
            return FromXmlObject(xmlContainer);
        }

        /// <summary>
        /// Creates a PwdAttrDefCollection from the given XML container object.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>A PwdAttrDefCollection, empty if the container holds no definitions</returns>
        public static PwdAttrDefCollection FromXmlObject(XmlPwdAttributeDefCollection obj)
        {
            var result = new PwdAttrDefCollection();

            if (obj == null || obj.PwdAttrDefs == null)
            {
                return result;
            }
            foreach (var def in obj.PwdAttrDefs)
            {
                // Invalid entries are skipped; repeated object types overwrite earlier ones,
                // matched ignoring case, so the last one wins.
                if (def.IsValid())
                {
                    result.Add(def);
                }
            }
            return result;
        }

    }
}
