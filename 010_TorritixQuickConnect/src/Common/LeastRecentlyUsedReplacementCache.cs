/*
 * Keeps items under a key derived from each item, evicting the least recently used ones once their
 * summed cost exceeds MaximumSize. A dictionary maps keys to nodes of a linked list ordered from
 * least to most recently used. Add and a successful TryGetItem move an item to the tail, and
 * eviction takes from the head. Subclasses supply each item's key and cost. Eviction recomputes
 * both, so they must not change while the item is cached.
 */
using System.Collections.Generic;
using System.Linq;

namespace Torritix.QuickConnect.Common
{
    public abstract class LeastRecentlyUsedReplacementCache<TKey, TItem>
    {
        /// <summary>
        /// Eviction continues until size is at or below 95% of the maximum, freeing a block so the
        /// next few adds do not each trigger a purge.
        /// </summary>
        const double releasingBlockRatio = 0.05;

        private LinkedList<TItem> itemUsage;
        private readonly Dictionary<TKey, LinkedListNode<TItem>> items;
        /// <summary>
        /// Starts at zero, so until it is set, any item with positive cost is evicted as soon as it
        /// is added.
        /// </summary>
        private long maximumSize;

        protected abstract int GetItemCost(TItem item);
        protected abstract TKey GetKeyForItem(TItem item);

        public LeastRecentlyUsedReplacementCache()
        {
            this.itemUsage = new LinkedList<TItem>();
            this.items = new Dictionary<TKey, LinkedListNode<TItem>>();
        }

        public LeastRecentlyUsedReplacementCache(IEqualityComparer<TKey> comparer)
        {
            this.itemUsage = new LinkedList<TItem>();
            this.items = new Dictionary<TKey, LinkedListNode<TItem>>(comparer);
        }

        public void Add(TItem item)
        {
            TKey key = this.GetKeyForItem(item);
            // Removing first means re-adding an existing key replaces the old item and moves it to
            // the most recent end, instead of making Dictionary.Add throw.
            this.Remove(key);

            LinkedListNode<TItem> node = new LinkedListNode<TItem>(item);
            this.items.Add(key, node);
            this.itemUsage.AddLast(node);

            this.PurgeOldItems();
        }

        public bool TryGetItem(TKey key, out TItem item)
        {
            LinkedListNode<TItem> node;
            if (this.items.TryGetValue(key, out node))
            {
                // Update usage
                item = node.Value;
                // Moving the node to the tail marks it as most recently used, pushing it furthest
                // from eviction.
                this.itemUsage.Remove(node);
                this.itemUsage.AddLast(node);

                return true;
            }
            else
            {
                item = default(TItem);
                return false;
            }
        }

        public bool Remove(TKey key)
        {
            LinkedListNode<TItem> node;
            if (this.items.TryGetValue(key, out node))
            {
                this.itemUsage.Remove(node);
                this.items.Remove(key);

                return true;
            }
            else
            {
                return false;
            }
        }

        public bool RemoveItem(TItem item)
        {
            return this.Remove(this.GetKeyForItem(item));
        }

        public void Clear()
        {
            this.itemUsage = new LinkedList<TItem>();
            this.items.Clear();
        }

        public long MaximumSize
        {
            get
            {
                return this.maximumSize;
            }

            set
            {
                this.maximumSize = value;
                PurgeOldItems();
            }
        }

        public long CurrentSize
        {
            get
            {
                // Recomputed on every call by summing GetItemCost over all items, so each Add and
                // each MaximumSize change costs time proportional to the item count. The seed 0
                // makes the running sum an int before it is widened to long.
                return this.items.Values.Aggregate(0, (summ, elem) => summ + GetItemCost(elem.Value));
            }
        }

        private void PurgeOldItems()
        {
            // Get current size
            long size = this.CurrentSize;
            if (size > this.maximumSize)
            {
                // Purge LRU last releasingBlockRatio elements
                while (size > (1.0 - LeastRecentlyUsedReplacementCache<TKey,TItem>.releasingBlockRatio) * maximumSize)
                {
                    // First is the least recently used node. Removing it from both the dictionary
                    // and the list keeps the two structures in step.
                    LinkedListNode<TItem> node = this.itemUsage.First;
                    size -= this.GetItemCost(node.Value);
                    this.items.Remove(this.GetKeyForItem(node.Value));
                    this.itemUsage.Remove(node);
                }
            }
        }
    }
}
