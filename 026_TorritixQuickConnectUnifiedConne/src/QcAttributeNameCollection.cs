namespace Torritix.QuickConnect.UnifiedConnectorModel
{
    using System;
    using global::System.Collections;
    using global::System.Collections.Generic;

    /// <summary>
    /// A collection of string values which represent attribute names in the Unified Connectivity Model.
    /// </summary>
    /// <remarks>
    /// Thread Safety: This class is implemented to be threadsafe. Different threads can access an instance
    /// at the same time. The implementation ensures consistency of internal state data for instance methods
    /// that modify the data. However, it is the responsibility of the caller to ensure thread safe access to this
    /// instance to avoid race conditions caused by multiple threads calling it.
    /// </remarks>
    public class QcAttributeNameCollection : ICollection<String>
    {
        /// <summary>
        /// Only the keys are used, as a case-insensitive set. The values are always null.
        /// </summary>
        Dictionary<string, string> attributeNames = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Initializes a new instance of the <see cref="QcAttributeNameCollection"/> class.
        /// </summary>
        public QcAttributeNameCollection()
        {
        }
 
        /// <summary>
        /// Adds the specified name to the collection.
        /// </summary>
        /// <param name="name">The name to add </param>
        public void Add(string name)
        {
            // Assigning through the indexer makes duplicate adds a no-op, and the first casing
            // added is kept. A null name throws ArgumentNullException.
            attributeNames[name] = null;
        }

        /// <summary>
        /// Adds the elements of the specified collection to the end of the collection.
        /// </summary>
        /// <param name="collection">The collection of strings to add.</param>
        public void AddRange(IEnumerable<string>collection)
        {
            foreach(string name in collection)
            {
                Add(name);
            }
        }

        /// <summary>
        /// Removes all names from the <see cref="QcAttributeNameCollection"/>.
        /// </summary>
        public void Clear()
        {
            attributeNames.Clear();
        }

        /// <summary>
        /// Determines whether an element is in the <see cref="QcAttributeNameCollection"/>.
        /// </summary>
        /// <param name="name">The name to locate in the collection.</param>
        /// <returns>True if the value is found in the collection; otherwise, false.</returns>
        public bool Contains(string name)
        {
            return attributeNames.ContainsKey(name);
        }

        /// <summary>
        /// Copies all the names in the collection to another collection.
        /// </summary>
        /// <param name="collection">The destination collection.</param>
        public void CopyTo(QcAttributeNameCollection collection)
        {
            // Copies into the other collection, so names already present there are merged
            // case-insensitively rather than duplicated.
            foreach (string name in attributeNames.Keys)
            {
                collection.Add(name);
            }
        }

        /// <summary>
        /// Copies the names in the collection to the destination array.
        /// </summary>
        /// <param name="destination">The destination array.</param>
        /// <param name="arrayIndex">The zero-based index relative to where copying will begin in the destination.</param>
        public void CopyTo(String[] destination, int arrayIndex)
        {
            // Order follows the dictionary's key enumeration, which is not guaranteed to be
            // insertion order.
            attributeNames.Keys.CopyTo(destination, arrayIndex);
        }

        /// <summary>
        /// Gets the number of elements contained in the <see cref="QcAttributeNameCollection"/>.
        /// </summary>
        /// <value>The number of elements contained in the <see cref="QcAttributeNameCollection"/>.</value>
        public int Count
        {
            get { return attributeNames.Count; }
        }

        /// <summary>
        /// Returns an enumerator that iterates through the names in the <see cref="QcAttributeNameCollection"/>.
        /// </summary>
        /// <returns>An enumerator for the collection.</returns>
        public System.Collections.Generic.IEnumerator<string> GetEnumerator()
        {
            IEnumerable<string> keys = attributeNames.Keys;
            return keys.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Determines whether the <see cref="QcAttributeNameCollection"/> is read-only.
        /// </summary>
        /// <value>True if the <see cref="QcAttributeNameCollection"/> is read-only; otherwise, false.</value>
        public bool IsReadOnly 
        { 
            get { return false; } 
        }

        /// <summary>
        /// Removes the name with the specified value from <see cref="QcAttributeNameCollection"/>.
        /// </summary>
        /// <param name="name">>The name to remove</param>
        /// <returns>True if the value is found and removed from the collection; otherwise, false.</returns>
        public bool Remove(string name)
        {
            return attributeNames.Remove(name);
        }
    }
}
