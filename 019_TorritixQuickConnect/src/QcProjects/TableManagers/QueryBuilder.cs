using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Torritix.QuickConnect.QcProjects.TableManagers{

/// <summary>
/// Fills $name placeholders in a query template by plain text replacement. Values are not escaped
/// or bound as SQL parameters.
/// </summary>
class QueryBuilder
{
	private String query;
	private Dictionary<String, String> parameters = new Dictionary<String, String>();

	public QueryBuilder(String query)
	{
		this.query = query;
		// A placeholder is "$" followed by one or more word characters; "$name" is the dictionary
		// key, including the "$".
		Regex regex = new Regex(@"[$]\w+");
		MatchCollection matches = regex.Matches(query);
		foreach (Match match in matches)
		{
			// Each placeholder found starts as null, meaning it has not been given a value yet.
			// Repeated placeholders collapse into one key.
			parameters[match.Value] = null;
		}
	}

	public void AddParameter(String name, String value)
	{
		// The name must include the leading "$" to match a key found in the template. Names that
		// are not in the template are still stored and replaced, which has no effect. Passing null
		// leaves the placeholder counted as missing.
		this.parameters[name] = value;
	}

	public void AddParameters(IEnumerable<KeyValuePair<String, String>> parameters)
	{
		foreach (KeyValuePair<String, String> kvp in parameters)
		{
			AddParameter(kvp.Key, kvp.Value);
		}
	}

	public void CheckParameters()
	{
		foreach (KeyValuePair<String, String> kvp in parameters)
		{
			// Throws on the first placeholder that still has no value, so no partly filled query
			// is ever returned.
			if (kvp.Value == null)
				throw new ApplicationException(String.Format("parameter {0} is not specified", kvp.Key));
		}
	}

	public String GetParametrizedQuery()
	{
		StringBuilder result = new StringBuilder(query);

		CheckParameters();

		foreach (KeyValuePair<String, String> kvp in parameters.OrderByDescending(p => p.Key.Length))
		{
			// Replaces every occurrence of the key, longer names first, so "$id" does not break
			// "$idList". For example, "$t" with "Users" turns "select * from $t" into
			// "select * from Users".
			result.Replace(kvp.Key, kvp.Value);
		}

		return result.ToString();
	}
}

}
