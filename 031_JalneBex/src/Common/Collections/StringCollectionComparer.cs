/*
 * Tests whether two lists of strings hold the same values, where equality is decided by the given
 * StringComparer. The values can be required in the same positions or in any order. The unordered
 * test sorts copies and then reuses the positional test.
 */
using System;
using System.Collections.Generic;

namespace JalneBex.Common.Collections
{
    public static class StringCollectionComparer
    {
        public static Boolean CompareOrdered(List<String> first, List<String> second, StringComparer comparer)
        {
            if (first.Count != second.Count)
            {
                return false;
            }

            var comparisonResult = true;

            if (comparisonResult)
            {
                for (var i = 0; i < first.Count; i++)
                {
                    // The comparer decides equality; for example, StringComparer.OrdinalIgnoreCase
                    // treats "a" and "A" as equal.
                    if (comparer.Compare(first[i], second[i]) != 0)
                    {
                        comparisonResult = false;
                        break;
                    }
                }
            }

            return comparisonResult;
        }

        public static Boolean CompareUnordered(IList<String> first, IList<String> second, StringComparer comparer)
        {
            // Count criteria
            if (first.Count != second.Count)
            {
                return false;
            }

            // Building list and sorting
            var sortedFirst = new List<String>(first);
            // Both lists are sorted copies, so the inputs stay unchanged. Sorting with the same
            // comparer lines up equal values, so {"b","a","a"} and {"a","b","a"} match while
            // {"a","b","b"} does not.
            sortedFirst.Sort(comparer);
            var sortedSecond = new List<String>(second);
            sortedSecond.Sort(comparer);

            return CompareOrdered(sortedFirst, sortedSecond, comparer);
        }
    }
}
