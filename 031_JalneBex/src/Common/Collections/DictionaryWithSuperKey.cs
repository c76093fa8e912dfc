using System.Collections.Generic;

namespace JalneBex.Common.Collections
{
    /// <summary>
    /// A dictionary with one "super key" whose entry stands for every key that has no entry of its
    /// own: reading a missing key (indexer or TryGetValue) gives the super key's value. ContainsKey,
    /// Keys and Count see only the entries that were added. ConnectorInfo uses String.Empty as the
    /// super key, so a configuration entry without an object type applies to all object types.
    /// </summary>
    public class DictionaryWithSuperKey<TKey, TValue> : Dictionary<TKey, TValue>, IDictionary<TKey, TValue>
    {
        private readonly TKey superKey;

        public DictionaryWithSuperKey(IEqualityComparer<TKey> comparer, TKey superKey)
            : base(comparer)
        {
            this.superKey = superKey;
        }

        public TKey SuperKey
        {
            get { return superKey; }
        }

        public new TValue this[TKey key]
        {
            get
            {
                TValue value;
                if (TryGetValue(key, out value))
                {
                    return value;
                }
                throw new KeyNotFoundException();
            }
            set
            {
                base[key] = value;
            }
        }

        public new bool TryGetValue(TKey key, out TValue value)
        {
            return base.TryGetValue(key, out value) || base.TryGetValue(superKey, out value);
        }
    }
}
