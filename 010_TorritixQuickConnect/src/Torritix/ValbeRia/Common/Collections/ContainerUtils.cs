namespace Torritix.ValbeRia.Common.Collections
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    /// <summary>
    /// Container utilities helper.
    /// </summary>
    public static class ContainerUtils
    {
        /// <summary>
        /// Returns the distinct list.
        /// </summary>
        /// <typeparam name="T">Type parameter for the elements.</typeparam>
        /// <param name="src">The source elements.</param>
        /// <returns>Returns the distinct list.</returns>
        public static List<T> GetDistinctList<T>(List<T> src)
        {
            var dict = new Dictionary<T, string>();
            foreach (var item in src)
            {
                // The indexer overwrites on a repeated key, where Add would throw. Equality uses
                // the default comparer for T. A null item throws, since Dictionary keys cannot be
                // null.
                dict[item] = string.Empty;
            }

            // The Dictionary contract does not specify the order of its keys, so callers should
            // not rely on the order of the result.
            return new List<T>(dict.Keys);
        }

        /// <summary>
        /// Returns an iteration limit to source => up to 'maxCount' elements of source.
        /// </summary>
        /// <param name="maxCount">The max count.</param>
        /// <param name="source">The source.</param>
        /// <typeparam name="T">Type parameter for the elements.</typeparam>
        /// <returns>Returns an iteration limit to maximum 'maxCount' elements from <paramref name="source"/>.</returns>
        public static IEnumerable<T> SetIterationLimit<T>(int maxCount, IEnumerable<T> source)
        {
            // no limit if -1
            int counter = maxCount;
            foreach (T value in source)
            {
                // The check runs before each yield. With maxCount 2 the counter goes 2, 1, 0, so
                // two items are yielded and the third is pulled but dropped. The source is always
                // advanced once past the limit. Any negative value other than -1 yields nothing.
                if (maxCount != -1 && counter-- <= 0)
                {
                    yield break;
                }

                yield return value;
            }
        }

        /// <summary>
        /// Converts a collection of Tin to a collection of Tout.
        /// </summary>
        /// <typeparam name="Tin">Type parameter for incoming objects.</typeparam>
        /// <typeparam name="Tout">Type parameter for outgoing objects.</typeparam>
        /// <param name="source">The source collections of type Tin.</param>
        /// <param name="converter">The conversion logic.</param>
        /// <returns>The collection of objects of type Tout resulting from the conversion.</returns>
        public static IEnumerable<Tout> ConvertCollection<Tin, Tout>(IEnumerable<Tin> source, Converter<Tin, Tout> converter)
        {
            foreach (var entry in source)
            {
                yield return converter(entry);
            }
        }

        /// <summary>
        /// Joins a list of collections.
        /// </summary>
        /// <typeparam name="T">Type parameter for the elements.</typeparam>
        /// <param name="collections">The collections to join.</param>
        /// <returns>Returns a list of collections.</returns>
        public static IEnumerable<T> JoinCollections<T>(IEnumerable<IEnumerable<T>> collections)
        {
            // Lazy: each inner collection is enumerated only when reached, in the given order. A
            // null inner collection throws at that point.
            foreach (IEnumerable<T> collection in collections)
            {
                foreach (T item in collection)
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Joins a list of collections.
        /// </summary>
        /// <typeparam name="T">Type parameter for the elements.</typeparam>
        /// <param name="collections">The collections to join.</param>
        /// <returns>Returns a list of collections.</returns>
        public static IEnumerable<T> JoinCollections<T>(params IEnumerable<T>[] collections)
        {
            foreach (IEnumerable<T> collection in collections)
            {
                foreach (T item in collection)
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Returns src or a empty collection if an exception of type <typeparamref name="ExceptionT"/> is thrown during the enumeration process. This method also takes a functor to process the exception encountered during the enumeration process.
        /// </summary>
        /// <typeparam name="T">Type parameter for the elements.</typeparam>
        /// <typeparam name="ExceptionT">Type parameter for the exception.</typeparam>
        /// <param name="src">The source of the elements.</param>
        /// <param name="onError">The functor to process the exception encountered during the enumeration process.</param>
        /// <returns>Returns src or a empty collection if an exception of type <typeparamref name="ExceptionT"/> is thrown during the enumeration process.</returns>
        public static IEnumerable<T> TryEnumerate<T, ExceptionT>(IEnumerable<T> src, Func<ExceptionT, Exception> onError) where ExceptionT : Exception
        {
            // Furnish api flavor of collection enumeration against an evil collection that
            // throws an unexpected error while going into the enumaration process. Here the
            // error specified in the parameter can be handled on a case by case basis enriching
            // the process of enumeration with an additional pattern of error handling while
            // not burdening the collection contract to include special case exception
            // management.

            using (var enm = src.GetEnumerator())
            {
                while (true)
                {
                    bool hasNext;
                    // C# forbids a yield return inside a try block that has a catch, so MoveNext
                    // is guarded here and the yield happens outside the try.
                    try
                    {
                        hasNext = enm.MoveNext();
                        if (!hasNext)
                        {
                            break;
                        }
                    }
                    catch (ExceptionT e)
                    {
                        // If onError returns null, the error is swallowed and the sequence ends
                        // quietly. Items yielded before the failure stay delivered. A non-null
                        // return is rethrown wrapped as the inner exception of an
                        // ArgumentException.
                        Exception ex = onError(e);
                        if (ex != null)
                        {
                            // Only exceptions of type ExceptionT raised by MoveNext are caught.
                            // Other exception types propagate unchanged. So do errors thrown by
                            // the consumer between items.
                            throw new ArgumentException(string.Format("Ill formated onError for source : {0}", src.ToString()), ex);
                        }

                        yield break;
                    }

                    // Yield
                    yield return enm.Current;
                }
            }
        }

        /// <summary>
        /// Adds elements from a sequence to the end of an list denoted by target.
        /// </summary>
        /// <typeparam name="T">Type parameter for the elements.</typeparam>
        /// <param name="target">The target list.</param>
        /// <param name="src">The source elements.</param>
        /// <returns>A source list.</returns>
        public static ICollection<T> AddRange<T>(this ICollection<T> target, IEnumerable<T> src)
        {
            foreach (T item in src)
            {
                // Eager: the whole source is enumerated at once. Returning target allows chained
                // calls.
                target.Add(item);
            }

            return target;
        }

        /// <summary>
        /// For each iteration logic in foreach loop.
        /// </summary>
        /// <typeparam name="T">Type parameter for the elements.</typeparam>
        /// <param name="src">The source elements.</param>
        /// <param name="action">The action method.</param>
        /// <returns>Returns a IEnumerable of type <typeparamref name="T"/>.</returns>
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> src, Action<T> action)
        {
            // Unlike the other helpers here, this runs eagerly. The action is applied to every
            // item before the method returns.
            foreach (T item in src)
            {
                action(item);
            }

            // Returns the same src instance, not a buffered copy, so enumerating the result
            // enumerates the source again.
            return src;
        }

        /// <summary>
        /// Zips the collection with another collection.
        /// </summary>
        /// <typeparam name="T1">Type parameter for the first collection element.</typeparam>
        /// <typeparam name="T2">Type parameter for the second collection element.</typeparam>
        /// <param name="src1">The source (first) collection.</param>
        /// <param name="src2">The other (second) collection.</param>
        /// <returns>Returns a IEnumerable of type <typeparamref name="T1"/> and <typeparamref name="T2"/>.</returns>
        public static IEnumerable<KeyValuePair<T1, T2>> Zip<T1, T2>(this IEnumerable<T1> src1, IEnumerable<T2> src2)
        {
            using (var enm1 = src1.GetEnumerator())
            using (var enm2 = src2.GetEnumerator())
            {
                // The && short-circuits, so enm2 is not advanced once enm1 is exhausted. If enm2
                // ends first, the item just taken from enm1 is consumed and discarded. Lengths 3
                // and 2 give 2 pairs.
                while (enm1.MoveNext() && enm2.MoveNext())
                {
                    yield return new KeyValuePair<T1, T2>(enm1.Current, enm2.Current);
                }
            }
        }

        /// <summary>
        /// Zip the collection with another collection pass on to a processing functor.
        /// </summary>
        /// <typeparam name="T1">Type parameter for the type of the first collection element.</typeparam>
        /// <typeparam name="T2">Type parameter for the type of the second collection element.</typeparam>
        /// <typeparam name="TResult">Type parameter for the result.</typeparam>
        /// <param name="src1">The source (first) collection.</param>
        /// <param name="src2">The other (second) collection.</param>
        /// <param name="func">The functor.</param>
        /// <returns>Returns a IEnumerable of type <typeparamref name="TResult"/>.</returns>
        public static IEnumerable<TResult> ZipWith<T1, T2, TResult>(this IEnumerable<T1> src1, IEnumerable<T2> src2, Func<T1, T2, TResult> func)
        {
            using (var enm1 = src1.GetEnumerator())
            using (var enm2 = src2.GetEnumerator())
            {
                // Same stopping rule as Zip: the output is as long as the shorter input, and func
                // runs only for complete pairs.
                while (enm1.MoveNext() && enm2.MoveNext())
                {
                    yield return func(enm1.Current, enm2.Current);
                }
            }
        }
    }
}
