/*
 * Keyed collections whose key is computed from each item by a converter delegate the caller
 * supplies. SimpleKeyedCollection adds TryGetValue and AddRange on top of KeyedCollection.
 * ValidateItemsKeyedCollection checks each item through an abstract hook before an insert or
 * replace, and DenyNullsKeyedCollection uses that hook to reject null items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace JalneBex.Common.Collections
{
    public class SimpleKeyedCollection<Tkey,Tvalue>: KeyedCollection<Tkey,Tvalue>
    {
        /// <summary>
        /// GetKeyForItem calls this on every add and replace. It is stored as given, so a null
        /// delegate fails only when the first item is keyed.
        /// </summary>
        private Converter<Tvalue, Tkey> keyCoverter;

        public SimpleKeyedCollection(Converter<Tvalue, Tkey> keyCoverter, IEqualityComparer<Tkey> comparer)
            : base(comparer)
        {
            this.keyCoverter = keyCoverter;
        }

        public SimpleKeyedCollection(Converter<Tvalue, Tkey> keyCoverter)
            : this(keyCoverter, EqualityComparer<Tkey>.Default)
        { }

        public bool TryGetValue(Tkey key, out Tvalue value)
        {
            // KeyedCollection creates its lookup dictionary lazily, so Dictionary can be null, for
            // example while the collection is empty; in that case the key is reported absent
            // instead of throwing.
            IDictionary<Tkey, Tvalue> dictionary = this.Dictionary;
            if (dictionary == null)
            {
                value = default(Tvalue);
                return false;
            }

            return dictionary.TryGetValue(key, out value);
        }

        /// <summary>
        /// Items are added one at a time, so a duplicate key or a rejected item throws midway and
        /// leaves the earlier items added.
        /// </summary>
        public void AddRange(IEnumerable<Tvalue> source)
        {
            foreach (Tvalue item in source)
            {
                this.Add(item);
            }
        }

        protected override Tkey GetKeyForItem(Tvalue item)
        {
            return keyCoverter(item);
        }
    }

    public abstract class ValidateItemsKeyedCollection<Tkey, Tvalue> : SimpleKeyedCollection<Tkey, Tvalue>
    {
        public ValidateItemsKeyedCollection(Converter<Tvalue, Tkey> keyCoverter, IEqualityComparer<Tkey> comparer)
            : base(keyCoverter, comparer)
        {

        }

        public ValidateItemsKeyedCollection(Converter<Tvalue, Tkey> keyCoverter)
            : base(keyCoverter)
        {

        }

        protected abstract void ValidateItem(Tvalue item);

        /// <summary>
        /// Validation runs before base.InsertItem, so a rejected item never reaches either the list
        /// or the key dictionary.
        /// </summary>
        protected override void InsertItem(int index, Tvalue item)
        {
            ValidateItem(item);
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, Tvalue item)
        {
            ValidateItem(item);
            base.SetItem(index, item);
        }
    }

    public class DenyNullsKeyedCollection<Tkey, Tvalue> : ValidateItemsKeyedCollection<Tkey, Tvalue>
    {
        public DenyNullsKeyedCollection(Converter<Tvalue, Tkey> keyCoverter, IEqualityComparer<Tkey> comparer)
            : base(keyCoverter, comparer)
        {

        }

        public DenyNullsKeyedCollection(Converter<Tvalue, Tkey> keyCoverter)
            : base(keyCoverter)
        {

        }

        protected override void ValidateItem(Tvalue item)
        {
            if (object.ReferenceEquals(item, null))
            {
                throw new ArgumentNullException("item");
            }
        }
    }
}
