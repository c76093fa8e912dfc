/*
 * Describes the child relation for one object class as a set of linked attributes, kept in a
 * dictionary keyed by name that ignores letter case. XML serialization goes through the
 * LinkedAttributes array property. The constructor and the setter each rebuild the dictionary from
 * scratch, and GetLinkedAttribute looks entries up by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Torritix.QuickConnect.Connectors.RalveLia.oimConfiguration
{
    [Serializable]
    public class ChildRelation
    {
        private Dictionary<string, LinkedAttribute> _attributes;

        public ChildRelation()
        {
            _attributes = new Dictionary<string, LinkedAttribute>(StringComparer.OrdinalIgnoreCase);
        }

        public ChildRelation(string objectClass, IEnumerable<LinkedAttribute> linkedAttributes)
        {
            if (linkedAttributes == null) { throw new ArgumentNullException("linkedAttributes"); }

            _attributes = new Dictionary<string, LinkedAttribute>(StringComparer.OrdinalIgnoreCase);

            foreach (var linkedAttribute in linkedAttributes)
            {
                if (linkedAttribute.Name == null) { throw new ArgumentException("linkedAttributes"); }
                // A later attribute with the same name in any letter case replaces an earlier one,
                // so "Member" and "member" leave one entry.
                _attributes[linkedAttribute.Name] = linkedAttribute;
            }

            ObjectClass = objectClass;
        }

        [XmlAttribute("objectClass")]
        public string ObjectClass { get; set; }

        [XmlArray("LinkedAttributes")]
        [XmlArrayItem("LinkedAttribute")]
        public LinkedAttribute[] LinkedAttributes
        {
            // A new array is built on each read, so changes to the returned array never reach the
            // dictionary.
            get { return _attributes.Values.ToArray(); }
            set
            {
                // Assignment discards every existing entry and null leaves the relation empty;
                // unlike the constructor, an entry with a null Name makes the dictionary indexer
                // throw ArgumentNullException.
                _attributes = new Dictionary<string, LinkedAttribute>(StringComparer.OrdinalIgnoreCase);
                if (value == null) { return; }

                foreach (var linkedAttribute in value)
                {
                    _attributes[linkedAttribute.Name] = linkedAttribute;
                }
            }
        }

        public LinkedAttribute GetLinkedAttribute(string name)
        {
            // Returns null for a null name as well as for an unknown one, and the match ignores
            // letter case.
            if (name == null) { return null; }

            LinkedAttribute rv;
            _attributes.TryGetValue(name, out rv);

            return rv;
        }
    }

    [Serializable]
    public class LinkedAttribute
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("primaryLink")]
        public bool PrimaryLink { get; set; }
    }
}
