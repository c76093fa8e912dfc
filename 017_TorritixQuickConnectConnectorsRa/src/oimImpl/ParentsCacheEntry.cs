/*
 * Caches parent chains for one relation, keyed by each object's XObjectKey, so a chain that has
 * been seen once can be reused. AddParents expands a chain by popping its first object over and
 * over. Each popped object is stored with the nodes left after it. GetParents then returns what
 * was stored, or null. The cache key is built from the child and parent table names and names of
 * the relation.
 */
namespace Torritix.QuickConnect.Connectors.RalveLia.oimImpl
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Cache of the parents of objects.
    /// 
    /// This is used to share the <see cref="OimParentNodeCollection"/> instances between objects.
    /// </summary>
    public class ParentsCacheEntry
    {
        ////////////////////////////////////////////////////////////////////////////////////////////
        #region Declarations

        readonly string _key;

        /// <summary>
        /// The OrdinalIgnoreCase comparer makes lookups ignore case in the object key.
        /// </summary>
        readonly Dictionary<string, OimParentNodeCollection> _parentsCache;

        #endregion
        ////////////////////////////////////////////////////////////////////////////////////////////
        #region Static methods

        /// <summary>
        /// Returns the key of the cache entry for a relation.
        /// </summary>
        /// <param name="relation"></param>
        /// <returns></returns>
        public static string GetCacheEntryKey(AeRelation relation)
        {
            if (relation == null)
            {
                return null;
            }
            // The names are joined with no separator: child table A, name B, parent table C, name
            // D give ABCD.
            return string.Format("{0}{1}{2}{3}", relation.Child.TableName, relation.Child.Name,
                                 relation.Parent.TableName, relation.Parent.Name);
        }
        #endregion
        ////////////////////////////////////////////////////////////////////////////////////////////
        #region Constructor

        /// <param name="relation"></param>
        public ParentsCacheEntry(AeRelation relation)
        {
            // A null relation leaves CacheKey null.
            _key = GetCacheEntryKey(relation);
            _parentsCache = new Dictionary<string, OimParentNodeCollection>(StringComparer.OrdinalIgnoreCase);
        }

        #endregion
        ////////////////////////////////////////////////////////////////////////////////////////////
        #region Properties

        public string CacheKey
        {
            get { return _key; }
        }

        #endregion
        ////////////////////////////////////////////////////////////////////////////////////////////
        #region Methods

        /// <param name="id"></param>
        /// <returns></returns>
        public OimParentNodeCollection GetParents(OimObjectId id)
        {
            if (OimObjectId.IsNullOrEmpty(id))
            {
                return null;
            }
            OimParentNodeCollection result;
            // On a miss TryGetValue leaves result null, so an unknown id returns null instead of
            // throwing.
            _parentsCache.TryGetValue(id.XObjectKey, out result);
            return result;
        }

        /// <param name="parents"></param>
        public void AddParents(OimParentNodeCollection parents)
        {
            if (parents == null)
            {
                return;
            }
            foreach (KeyValuePair<string, OimParentNodeCollection> expandedEntry in ExpandParents(parents))
            {
                // Indexer assignment overwrites existing entries, so adding a chain again replaces
                // the stored chains of the objects it contains.
                _parentsCache[expandedEntry.Key] = expandedEntry.Value;
            }
        }

        /// <param name="parents"></param>
        /// <returns></returns>
        private Dictionary<string, OimParentNodeCollection> ExpandParents(OimParentNodeCollection parents)
        {
            // For the chain A, B, C this returns A to [B, C], B to [C] and C to an empty
            // collection. Popping stops once the remainder is empty or its first root is null.
            var result = new Dictionary<string, OimParentNodeCollection>();

            OimParentNodeCollection lesserParents;
            OimObjectId root;
            while (OimParentNodeCollectionUtils.PopTop(parents, out lesserParents, out root))
            {
                // The last object gets an empty collection, not null, so GetParents can tell an
                // object with no further parents from one that was never added.
                result[root.XObjectKey] = lesserParents;
                parents = lesserParents;
            }
            return result;
        }

        #endregion
    }
}
