/*
 * Each change builds a modified copy of a dictionary or list and then stores it back through the
 * ref parameter, so an instance a reader already holds is never altered. Dictionary copies keep
 * the source comparer. No lock is taken here; whether concurrent writers see each other's changes
 * depends on the caller's locking.
 */
using System.Collections.Generic;

namespace JalneBex.Common
{
    public static class CopyOnWrite
    {
        /// <summary>
        /// Swaps in a new empty dictionary, so readers holding the old instance still see its
        /// contents.
        /// </summary>
        public static void Clear<K, V>(ref Dictionary<K, V> dictionary)
        {
            Dictionary<K, V> copy = new Dictionary<K, V>(dictionary.Comparer);
            dictionary = copy;
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key before the field is reassigned, so on failure
        /// the caller keeps the old instance.
        /// </summary>
        public static void Add<K, V>(ref Dictionary<K, V> dictionary, K key, V value)
        {
            Dictionary<K, V> copy = new Dictionary<K, V>(dictionary, dictionary.Comparer);
            copy.Add(key, value);
            dictionary = copy;
        }

        public static bool Remove<K, V>(ref Dictionary<K, V> dictionary, K key)
        {
            Dictionary<K, V> copy = new Dictionary<K, V>(dictionary, dictionary.Comparer);
            bool removed = copy.Remove(key);
            dictionary = copy;
            return removed;
        }

        /// <summary>
        /// oldValue is default(V) when the key is missing, and the field is still replaced with an
        /// equal copy.
        /// </summary>
        public static bool Remove<K, V>(ref Dictionary<K, V> dictionary, K key, out V oldValue)
        {
            Dictionary<K, V> copy = new Dictionary<K, V>(dictionary, dictionary.Comparer);
            bool found = copy.TryGetValue(key, out oldValue);
            if (found)
                copy.Remove(key);
            dictionary = copy;
            return found;
        }

        public static void SetValue<K, V>(ref Dictionary<K, V> dictionary, K key, V value)
        {
            Dictionary<K, V> copy = new Dictionary<K, V>(dictionary, dictionary.Comparer);
            copy[key] = value;
            dictionary = copy;
        }

        /// <summary>
        /// Adds or overwrites the key; returns true with the replaced value only when the key
        /// already existed.
        /// </summary>
        public static bool SetValue<K, V>(ref Dictionary<K, V> dictionary, K key, V value, out V oldValue)
        {
            Dictionary<K, V> copy = new Dictionary<K, V>(dictionary, dictionary.Comparer);
            bool found = copy.TryGetValue(key, out oldValue);
            copy[key] = value;
            dictionary = copy;
            return found;
        }

        public static void Add<T>(ref List<T> list, T value)
        {
            List<T> copy = new List<T>(list);
            copy.Add(value);
            list = copy;
        }

        /// <summary>
        /// List.Remove drops just the first equal element: removing 2 from [2, 5, 2] leaves [5, 2].
        /// </summary>
        public static bool Remove<T>(ref List<T> list, T value)
        {
            List<T> copy = new List<T>(list);
            bool removed = copy.Remove(value);
            list = copy;
            return removed;
        }
    }
}
