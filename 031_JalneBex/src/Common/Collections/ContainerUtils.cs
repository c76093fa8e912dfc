/*
 * Generic helpers for lists and sequences: removing duplicates, capping a count, mapping,
 * concatenating, enumerating while filtering exceptions, zipping, and a set that keeps insertion
 * order. Except AddRange and ForEach, the sequence helpers are iterators, so nothing runs until
 * the caller enumerates the result, and it runs again on each enumeration. OrderedSet is a
 * KeyedCollection in which each item is its own key, and it drops duplicate inserts in InsertItem,
 * which the constructors, Add and AddRange all reach.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace JalneBex.Common.Collections
{
    public static class ContainerUtils
    {
        public static List<T> GetDistinctList<T>(List<T> src)
        {
            // Only the keys matter here; assigning by key overwrites repeats, so each equal
            // element is kept once. A null element makes the indexer throw ArgumentNullException.
            // The result follows the dictionary's key order, and Dictionary does not promise that
            // this is first-seen order.
            var uniqueDict = new Dictionary<T, String>();
            foreach (var item in src)
            {
                uniqueDict[item] = String.Empty;
            }

            var distinctResults = new List<T>(uniqueDict.Keys);
            return distinctResults;
        }

        public static IEnumerable<T> SetIterationLimit<T>(int maxCount, IEnumerable<T> source)
        {
            var remaining = maxCount;
            foreach (var item in source)
            {
                // -1 means no limit. The post-decrement admits exactly maxCount items: with
                // maxCount 2, the first item sees 2 and the second sees 1, and the third sees 0
                // and stops. Any other negative value or 0 yields nothing. The source has already
                // moved to the item after the last one yielded.
                if (maxCount != -1 && remaining-- <= 0)
                {
                    yield break;
                }
                yield return item;
            }
        }

        public static IEnumerable<Tout> ConvertCollection<Tin, Tout>(IEnumerable<Tin> source, Converter<Tin, Tout> converter)
        {
            foreach (Tin sourceElem in source)
            {
                Tout val = converter(sourceElem);
                yield return val;
            }
        }

        public static IEnumerable<T> JoinCollections<T>(IEnumerable<IEnumerable<T>> collections)
        {
            foreach (var collection in collections)
            {
                foreach (var item in collection)
                {
                    yield return item;
                }
            }
        }

        public static IEnumerable<T> JoinCollections<T>(params IEnumerable<T>[] collections)
        {
            foreach (var collection in collections)
            {
                foreach (var item in collection)
                {
                    yield return item;
                }
            }
        }

        public static IEnumerable<T> TryEnumerate<T, ExceptionT>(IEnumerable<T> src, Func<ExceptionT, Exception> onError) where ExceptionT : Exception
        {
            using (var srcEnumerator = src.GetEnumerator())
            {
                while (true)
                {
                    // Only MoveNext is inside the try, because C# does not allow yield return
                    // inside a try block that has a catch. Exceptions thrown by the consumer
                    // between items are therefore not caught.
                    try
                    {
                        var hasValue = srcEnumerator.MoveNext();
                        if (!hasValue)
                        {
                            break;
                        }
                    }
                    catch (ExceptionT ex)
                    {
                        // onError decides what happens: a null result ends the sequence quietly
                        // after the items already yielded, and any other result is thrown in place
                        // of the original exception. Exceptions that are not ExceptionT pass
                        // through unchanged.
                        var wrappedException = onError(ex);
                        if (wrappedException == null)
                        {
                            break;
                        }
                        throw wrappedException;
                    }

                    yield return srcEnumerator.Current;
                }
            }
        }

        /// <summary>
        ///     Accumulates all the elements into a target collection.
        /// </summary>
        /// <typeparam name="T">the type of the elements in the target collection</typeparam>
        /// <param name="target">the target collection to add to</param>
        /// <param name="src">the source of elements to add</param>
        /// <returns>the target collection with a new source of items added</returns>
        public static ICollection<T> AddRange<T>(this ICollection<T> target, IEnumerable<T> src)
        {
            // Items are added one at a time, so if src throws partway through, the items added
            // before that stay in target.
            foreach (var item in src)
            {
                target.Add(item);
            }

            return target;
        }

        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> src, Action<T> action)
        {
            foreach (var t in src)
            {
                action(t);
            }

            // Returns the same sequence object, so a lazy src will be enumerated again by anything
            // that uses the result.
            return src;
        }

        public static IEnumerable<KeyValuePair<T1, T2>> Zip<T1, T2>(this IEnumerable<T1> src1, IEnumerable<T2> src2)
        {
            // && short-circuits, so src2 is only advanced after src1 has produced an item. Pairing
            // stops at the shorter sequence: sequences of 3 and 5 items give 3 pairs.
            using (var src1Enumerator = src1.GetEnumerator())
            using (var src2Enumerator = src2.GetEnumerator())
                while (src1Enumerator.MoveNext() && src2Enumerator.MoveNext())
                {
                    yield return new KeyValuePair<T1, T2>(src1Enumerator.Current, src2Enumerator.Current);
                }
        }
        public static IEnumerable<TResult> ZipWith<T1, T2, TResult>(this IEnumerable<T1> src1, IEnumerable<T2> src2, Func<T1, T2, TResult> func)
        {
            using (var src1Enumerator = src1.GetEnumerator())
            using (var src2Enumerator = src2.GetEnumerator())
                while (src1Enumerator.MoveNext() && src2Enumerator.MoveNext())
                {
                    // Pairing works as in Zip: the shorter input sets the length, and func is
                    // called once per pair as the caller enumerates.
                    yield return func(src1Enumerator.Current, src2Enumerator.Current);
                }
        }
    }
    /// <summary>
    ///     Provides an ordered collection of len items that are guaranteed to be unique
    /// </summary>
    /// <typeparam name="T">the type of the collection items</typeparam>
    /// <remarks>
    ///     needs to be a key collection with the item as the key.
    /// </remarks>
    public class OrderedSet<T> : KeyedCollection<T, T>
    {
        public OrderedSet() : this(EmptyArray<T>.Instance, EqualityComparer<T>.Default)
        {
        }

        public OrderedSet(IEqualityComparer<T> comparer) : this(EmptyArray<T>.Instance, comparer)
        {
        }

        public OrderedSet(IEnumerable<T> collection) : this(collection, EqualityComparer<T>.Default)
        {
        }

        /// <summary>
        /// Items that the comparer finds equal are kept once, in first-seen position. For example,
        /// with a case-insensitive comparer, "A", "a", "B" becomes "A", "B".
        /// </summary>
        public OrderedSet(IEnumerable<T> collection, IEqualityComparer<T> comparer) : base(comparer)
        {
            foreach (var item in collection)
            {
                if (!Contains(item))
                {
                    Add(item);
                }
            }
        }

        /// <summary>
        /// Because the item is its own key, lookups and the duplicate test both use the comparer
        /// passed to the constructor.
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
            // A duplicate is silently ignored rather than raising KeyedCollection's duplicate-key
            // error, so Add of an existing item leaves Count unchanged.
            if (!Contains(item)) base.InsertItem(index, item);
        }

        /// <summary>   Adds a range. </summary>
        ///
        /// <param name="collection">   The collection. </param>

        public void AddRange(IEnumerable<T> collection)
        {
            foreach (var item in collection)
            {
                Add(item);
            }
        }

        /// <summary>   Attempts to get value. </summary>
        ///
        /// <param name="item">         The item. </param>
        /// <param name="foundItem">    [out] The found item. </param>
        ///
        /// <returns>   true if it succeeds, false if it fails. </returns>

        public bool TryGetValue(T item, out T foundItem)
        {
            // With the default threshold, KeyedCollection creates its lookup dictionary on the
            // first add, so a set that has never held an item has none and reports not found.
            var d = Dictionary;
            if (d != null)
            {
                // The result is the stored instance, which can differ from the argument: with a
                // case-insensitive comparer, looking up "abc" finds a stored "ABC".
                return d.TryGetValue(item, out foundItem);
            }

            foundItem = default(T);
            return false;
        }

        /// <summary>   Gets a range. </summary>
        ///
        /// <param name="index">    Zero-based index of the. </param>
        /// <param name="count">    Number of s. </param>
        ///
        /// <returns>   The range. </returns>

        public List<T> GetRange(int index, int count)
        {
            if (index < 0 || count < 0)
            {
                throw new ArgumentException(string.Empty, index < 0 ? "index" : "count");
            }

            // Writing the test as Count - index avoids the overflow that index + count could
            // cause. With Count 5 and index 3, a count of 2 returns the items at 3 and 4, and a
            // count of 3 throws. An index past Count makes the difference negative, so it also
            // throws.
            if (this.Count - index < count)
            {
                throw new ArgumentException(string.Empty, "size");
            }

            var list = new List<T>(count);
            for (var i = 0; i < count; i++)
            {
                list.Add(this[i + index]);
            }

            return list;
        }
    }
}
