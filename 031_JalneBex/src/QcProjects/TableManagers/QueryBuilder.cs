namespace JalneBex.QcProjects.TableManagers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Provides simple and quick way to build a parameterized query string (like this: “$param” ) that is used by these tables
    /// </summary>
    internal class QueryBuilder
    {
        string query;
        Dictionary<string, string> parameters = new Dictionary<string, string>();

        /// <summary>
        /// QueryBuilder constructor
        /// </summary>
        /// <param name="query">The parameterized query text</param>
        public QueryBuilder(string query)
        {
            this.query = query;
            // A name is $ followed by word characters, so "$id," yields "$id", and repeated names
            // share one entry.
            Regex nameFinderRegex = new Regex(@"[$]\w+");
            foreach (Match match in nameFinderRegex.Matches(query))
            {
                // Null marks the parameter as not yet set; CheckParameters rejects any that stay
                // null.
                this.parameters[match.Value] = null;
            }
        }

        /// <summary>
        /// Set a parameter value
        /// </summary>
        /// <param name="name">The name of the parameter as in the parameterized string including the leading $ character</param>
        /// <param name="value">This is the text that will replace the parameter name once the actual or final query will be constructed</param>
        public void AddParameter(string name, string value)
        {
            // Names not found in the query are still stored; they are replaced if present and
            // otherwise ignored.
            this.parameters[name] = value;
        }

        /// <summary>
        /// Set parameter values
        /// </summary>
        /// <param name="parameters">List of parameters to set to query parameters</param>
        public void AddParameters(IEnumerable<KeyValuePair<string, string>> parameters)
        {
            foreach (var parameter in parameters)
                AddParameter(parameter.Key, parameter.Value);
        }

        /// <summary>
        /// Validate if all parameters were setted.
        /// </summary>
        public void CheckParameters()
        {
            // An empty value counts as set; only null throws.
            foreach (var parameter in parameters)
            {
                if (parameter.Value == null)
                    throw new ApplicationException(string.Format("parameter {0} is not specified", parameter.Key));
            }
        }

        /// <summary>
        /// Build actual query from parameterized query string
        /// </summary>
        /// <returns>The actual query with parameters replaced with values</returns>
        public string GetParametrizedQuery()
        {
            // Values are inserted as raw text, not as SQL parameters, so they go into the query as
            // written.
            StringBuilder result = new StringBuilder(query);
            CheckParameters();
            foreach (KeyValuePair<string, string> parameter in parameters.OrderByDescending(p => p.Key.Length))
            {
                // Plain substring replacement: "$id" also matches inside "$idList", so longer
                // names are replaced first to keep a prefix from breaking another name.
                result.Replace(parameter.Key, parameter.Value);
            }
            return result.ToString();
        }
    }
}
