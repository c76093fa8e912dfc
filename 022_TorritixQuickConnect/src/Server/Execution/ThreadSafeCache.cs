/*
 * Wraps a dictionary for caches that many threads read from. Reads go straight to CacheDictionary
 * without locking. AddItem, Remove and Clear all take one lock and pass the field by ref to
 * CopyOnWrite helpers, which may replace it. AddItem checks again under the lock and runs the
 * factory only when the key is still absent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Torritix.QuickConnect.ConnectorSpace;
using Torritix.QuickConnect.Common;

namespace Torritix.QuickConnect.Server.Execution
{
    
    internal class ThreadSafeCache<TKey, TValue> 
    {
        public ThreadSafeCache() : this(EqualityComparer<TKey>.Default)
        {
        }

        private readonly object syncObject = new object();
        protected Dictionary<TKey, TValue> cache;

        public ThreadSafeCache(IEqualityComparer<TKey> comparer)
        {
            this.cache = new Dictionary<TKey, TValue>(comparer);
        }

        public IDictionary<TKey, TValue> CacheDictionary
        {
            get { return this.cache; }
        }

        /// <summary>
        /// The factory runs while the lock is held, so a slow creation blocks every other add,
        /// removal or clear on this cache. If the factory throws, nothing is stored.
        /// </summary>
        public TValue AddItem(TKey key, Func<TValue> createNewItemFunc)
        {
            lock (this.syncObject)
            {
                TValue item = default(TValue);
                if (!this.cache.TryGetValue(key, out item))
                {
                    item = createNewItemFunc();
                    CopyOnWrite.Add(ref this.cache, key, item);
                }
                return item;
            }
        }

        public bool Remove(TKey key)
        {
            lock (this.syncObject)
            {
                return CopyOnWrite.Remove(ref this.cache, key);
            }
        }

        public IDictionary<TKey, TValue> Clear()
        {
            lock (this.syncObject)
            {
                IDictionary<TKey, TValue> oldCache = this.CacheDictionary;
                CopyOnWrite.Clear(ref this.cache);
                return oldCache;
            }
        }
    }
}
