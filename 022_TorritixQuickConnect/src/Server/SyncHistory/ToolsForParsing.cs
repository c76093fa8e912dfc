/*
 * Splits a filter string of the form key='value' into ordered name/value pairs using a regular
 * expression.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Torritix.QuickConnect.Server.Properties;

namespace Torritix.QuickConnect.Server.SyncHistory
{
    static class ToolsForParsing
    {
        public static IList<KeyValuePair<string, string>> GetNameValuePairs(string filterString)
        {
            if (filterString == null)
            {
                // Unlike the iterator above, this is an ordinary method, so a null argument throws
                // at the call. An empty string gives an empty list.
                throw new System.ArgumentNullException("filterString");
            }

            // Keys are word characters, and values run up to the last quote that comes before any
            // semicolon. For example, "Name='abc';Type='x'" yields (Name, abc) and (Type, x). Text
            // that does not match the pattern is skipped.
            string pattern = string.Format("(?<{0}>\\w+)='(?<{1}>[^;]*)'", "Key", "Value");
            Regex regexp = new Regex(pattern);

            MatchCollection matches = regexp.Matches(filterString);

            List<KeyValuePair<string, string>> result = new List<KeyValuePair<string, string>>();
            foreach (Match match in matches)
            {
                GroupCollection groups = match.Groups;
                string key = groups["Key"].Value;
                string value = groups["Value"].Value;
                result.Add(new KeyValuePair<string, string>(key, value));
            }

            return result;
        }
    }
}
