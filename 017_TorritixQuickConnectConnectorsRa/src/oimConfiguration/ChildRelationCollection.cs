/*
 * Indexes ChildRelation objects by object class, ignoring letter case, so a relation can be found
 * by class name and the whole set enumerated. The constructor and Add treat repeats differently.
 * The constructor throws on a duplicate or null class. Add silently skips a null relation or class
 * and replaces an existing entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torritix.QuickConnect.Connectors.RalveLia.oimConfiguration
{
    [Serializable]
    public class ChildRelationCollection : IEnumerable<ChildRelation>
    {
        private readonly Dictionary<string, ChildRelation> _relations;

        public ChildRelationCollection()
        {
            _relations = new Dictionary<string, ChildRelation>(StringComparer.OrdinalIgnoreCase);
        }

        public ChildRelationCollection(IEnumerable<ChildRelation> children)
        {
            if (children == null) { throw new ArgumentNullException("children"); }

            _relations = new Dictionary<string, ChildRelation>(StringComparer.OrdinalIgnoreCase);

            foreach (var rel in children)
            {
                // Dictionary.Add throws ArgumentException when two relations share an object class
                // in any letter case, and ArgumentNullException when one has no class.
                _relations.Add(rel.ObjectClass, rel);
            }
        }

        /// <summary>
        /// A null or unknown class gives null rather than an exception; the indexer below performs
        /// the same lookup.
        /// </summary>
        public ChildRelation GetRelation(string objectClass)
        {
            if (objectClass == null) { return null; }
            
            ChildRelation rv;
            _relations.TryGetValue(objectClass, out rv);

            return rv;
        }

        public void Add(ChildRelation rel)
        {
            if (rel == null || rel.ObjectClass == null) { return; }
            _relations[rel.ObjectClass] = rel;
        }

        public ChildRelation this[string objectClass]
        {
            get
            {
                if (objectClass == null) { return null; }

                ChildRelation rv;
                _relations.TryGetValue(objectClass, out rv);

                return rv;
            }
        }
        public int Count { get { return _relations.Count; } }

        IEnumerator<ChildRelation> IEnumerable<ChildRelation>.GetEnumerator()
        {
            // Yields the stored relations in the dictionary's order, which is not guaranteed to
            // match the order they were added.
            return _relations.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _relations.Values.GetEnumerator();
        }
    }
}
