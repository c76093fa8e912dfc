/*
 * Combines several comparison functions into one multi-key comparison.
 */
using System;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using Torritix.QuickConnect.Common;


namespace Torritix.QuickConnect.UI.Utils
{
    internal class CompareUtils
    {
        public static int MultipleSortCompare<T>(T param1, T param2, params Func<T, T, int>[] compareFuncs)
        {
            int result = 0;
            for (int i = 0; i < compareFuncs.Length; i++)
            {
                // The first nonzero result decides. For example, with functions comparing by name
                // then age, equal names fall through to the age comparison. No functions gives 0.
                if ((result = compareFuncs[i](param1, param2)) != 0) break;
            }
            return result;
        }
    }
}
