/*
 * Compares two string lists by content under a caller-supplied StringComparer, either position by
 * position or as unordered multisets. The unordered form sorts copies of both lists and then
 * reuses the ordered check.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.QuickConnect.Common.Collections
{
    public static class StringCollectionComparer
    {
        public static bool CompareOrdered(List<string> first, List<string> second, StringComparer comparer)
        {
            if (first.Count != second.Count)
            {
                return false;
            }

            var resultEqual = true;

            if (resultEqual)
            {
                for (int i = 0; i < first.Count; i++)
                {
                    if (comparer.Compare(first[i], second[i]) != 0)
                    {
                        resultEqual = false;
                        break;
                    }
                }
            }

            return resultEqual;
        }

        public static bool CompareUnordered(IList<string> first, IList<string> second, StringComparer comparer)
        {
            if (first.Count != second.Count)
            {
                return false;
            }

            // Sorting copies leaves the inputs untouched. Duplicates still count, so {a,a,b} and
            // {b,a,a} match but {a,a,b} and {a,b,b} do not.
            List<string> tempFirst = new List<string>(first);
            tempFirst.Sort(comparer);

            List<string> tempSecond = new List<string>(second);
            tempSecond.Sort(comparer);

            return StringCollectionComparer.CompareOrdered(tempFirst, tempSecond, comparer);
        }
    }
}
