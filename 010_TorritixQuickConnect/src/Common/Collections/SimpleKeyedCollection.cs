/*
 * Keeps items in insertion order while indexing them by a key that a caller-supplied converter
 * extracts from each item, and adds a non-throwing lookup and a bulk add.
 */
namespace Torritix.QuickConnect.Common.Collections {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    public class SimpleKeyedCollection<Tkey, Tvalue> : KeyedCollection<Tkey, Tvalue> {

        private Converter<Tvalue, Tkey> keyCoverter;

        public SimpleKeyedCollection(Converter<Tvalue, Tkey> keyCoverter, IEqualityComparer<Tkey> comparer)
            : base(comparer) {
            this.keyCoverter = keyCoverter;
        }

        public SimpleKeyedCollection(Converter<Tvalue, Tkey> keyCoverter)
            : this(keyCoverter, EqualityComparer<Tkey>.Default) {
        }

        public bool TryGetValue(Tkey key, out Tvalue value) {
            // KeyedCollection builds its lookup dictionary lazily, so Dictionary is null while
            // none exists; in that case the lookup reports a miss with the default value.
            IDictionary<Tkey, Tvalue> d = Dictionary;
            if (d != null) {
                return d.TryGetValue(key, out value);
            }
            value = default(Tvalue);
            return false;
        }

        public void AddRange(IEnumerable<Tvalue> source) {
            // Items are added one at a time, so a duplicate key throws partway through and the
            // earlier items stay added.
            foreach (Tvalue item in source) {
                Add(item);
            }
        }

        protected override Tkey GetKeyForItem(Tvalue item) {
            return keyCoverter(item);
        }
    }
}
