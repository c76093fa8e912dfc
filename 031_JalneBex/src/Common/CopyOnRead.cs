/*
 * Returns a snapshot of a master dictionary with the same comparer, built under the caller's lock
 * only while the cached reference is null and reused afterwards.
 */
using System.Collections.Generic;

namespace JalneBex.Common
{
    public static class CopyOnRead
    {
        public static Dictionary<K, V> GetCopy<K, V>(object syncObj, Dictionary<K, V> masterCopy, ref Dictionary<K, V> cachedCopy)
        {
            Dictionary<K, V> copy = cachedCopy;
            if (copy == null)
            {
                lock (syncObj)
                {
                    copy = new Dictionary<K, V>(masterCopy, masterCopy.Comparer);
                    cachedCopy = copy;
                }
            }
            return copy;
        }
    }
}
