/*
 * Indexes CustomNamespace entries by name, ignoring letter case, for lookup and enumeration; only
 * the constructor fills it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Torritix.QuickConnect.Connectors.RalveLia.oimConfiguration
{
    [Serializable]
    public class CustomNamespaceCollection : IEnumerable<CustomNamespace>
    {
        private readonly Dictionary<string, CustomNamespace> _namespaces;

        public CustomNamespaceCollection()
        {
            _namespaces = new Dictionary<string, CustomNamespace>(StringComparer.OrdinalIgnoreCase);
        }

        public CustomNamespaceCollection(IEnumerable<CustomNamespace> children)
        {
            if (children == null) { throw new ArgumentNullException("children"); }

            _namespaces = new Dictionary<string, CustomNamespace>(StringComparer.OrdinalIgnoreCase);

            foreach (var ns in children)
            {
                // A repeated name in any letter case throws ArgumentException and a null name
                // throws ArgumentNullException, so such input fails as soon as it is turned into
                // this collection.
                _namespaces.Add(ns.Name, ns);
            }
        }

        public CustomNamespace this[string name]
        {
            get
            {
                // A null or unknown name returns null rather than throwing.
                if (name == null) { return null; }

                CustomNamespace rv;
                _namespaces.TryGetValue(name, out rv);

                return rv;
            }
        }
        public int Count { get { return _namespaces.Count; } }

        IEnumerator<CustomNamespace> IEnumerable<CustomNamespace>.GetEnumerator()
        {
            return _namespaces.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _namespaces.Values.GetEnumerator();
        }
    }
}
