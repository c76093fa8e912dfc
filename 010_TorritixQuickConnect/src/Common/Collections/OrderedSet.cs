/*
 * Keeps distinct items in insertion order with hashed lookup. It is a KeyedCollection whose key is
 * the item itself, so the base list holds the order and the base dictionary, built with the given
 * comparer, decides what counts as a duplicate. Adds from the constructors, Add and AddRange all
 * pass through InsertItem, which drops items already present, so a duplicate is ignored rather
 * than raising.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.Common.Collections
{
    public class OrderedSet<T> : KeyedCollection<T, T>
    {
        public OrderedSet()
            : this(EmptyArray<T>.Instance, EqualityComparer<T>.Default)
        {
        }

        public OrderedSet(IEqualityComparer<T> comparer)
            : this(EmptyArray<T>.Instance, comparer)
        {
        }

        public OrderedSet(IEnumerable<T> collection)
            : this(collection, EqualityComparer<T>.Default)
        {
        }

        public OrderedSet(IEnumerable<T> collection, IEqualityComparer<T> comparer)
            : base(comparer)
        {
            // add the items to the set making 
            // sure there are no duplicates
            foreach (var item in collection)
            {
                if (!Contains(item))
                {
                    Add(item);
                }
            }
        }
        #region implementation

        /// <summary>
        /// Because each item is its own key, the comparer passed to the base constructor is the
        /// equality rule for the whole set.
        /// </summary>
        protected override T GetKeyForItem(T item)
        {
            return item;
        }

        protected override void SetItem(int index, T item)
        {
            base.SetItem(index, item);
        }

        protected override void InsertItem(int index, T item)
        {
            // Adding an item that is already present does nothing and raises no error, so the item
            // keeps the position where it was first inserted.
            if (!Contains(item))
            {
                base.InsertItem(index, item);
            }
        }
        #endregion

        public void AddRange(IEnumerable<T> collection)
        {
            foreach (var item in collection)
            {
                Add(item);
            }
        }

        public bool TryGetValue(T item, out T foundItem)
        {
            // The base dictionary is only created once items are added, so an empty set reports
            // not found. A match returns the stored instance, which can differ from the argument:
            // with a case-insensitive comparer holding "Abc", looking up "abc" yields "Abc".
            var dict = Dictionary;
            if (dict == null)
            {
                foundItem = default(T);
                return false;
            }
            return dict.TryGetValue(item, out foundItem);
        }

        public List<T> GetRange(int index, int count)
        {
            if (index < 0 || count < 0)
            {
                throw new ArgumentException(string.Empty, index < 0 ? "index" : "count");
            }
            // Example: with 5 items, index 3 and count 3 leave only 2 items, so this throws naming
            // "size"; otherwise a new list with copies of the references is returned.
            if (this.Count - index < count)
            {
                throw new ArgumentException(string.Empty, "size");
            }
            var res = new List<T>(count);
            for (var i = 0; i < count; ++i)
            {
                res.Add(this[i + index]);
            }
            return res;
        }
    }
}
