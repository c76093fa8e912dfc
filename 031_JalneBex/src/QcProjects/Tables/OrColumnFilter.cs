/*
 * Combines child filters with " or " and wraps them in parentheses so the group stays intact when
 * ColumnFilterUtils joins it with " and ".
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace JalneBex.QcProjects.Tables
{
	public class OrColumnFilter : ColumnFilter
	{
		private readonly ColumnFilter[] andColumnFilters;

		public OrColumnFilter(ColumnFilter[] andColumnFilters)
		{
			this.andColumnFilters = andColumnFilters;
		}

		public ColumnFilter[] AndColumnFilters
		{
			get { return andColumnFilters; }
		}

		public override string BuildFilterExpression(string sqlParamOffsetString,
		                                             IList<SqlParameter> addSqlParamsHere)
		{
			if (andColumnFilters.Length == 0)
				return null;

			if (andColumnFilters.Length == 1)
				return andColumnFilters[0].BuildFilterExpression(sqlParamOffsetString, addSqlParamsHere);

			// Children get the parent suffix plus "_0", "_1" and so on; a lone child keeps the
			// parent suffix, and no children yields null. Example: suffix "_2" with two children
			// gives "_2_0" and "_2_1".
			int filterIdx = 0;
			return string.Format(
				"({0})",
				string.Join(
					" or ",
					andColumnFilters.Select(
						c => c.BuildFilterExpression(sqlParamOffsetString + "_" + (filterIdx++).ToString(),
							addSqlParamsHere))
					 .ToArray()));
		}
	}
}
