/*
 * Matches rows whose XML connection column has a root connection element whose name attribute is
 * LIKE a parameter, so % and _ in the filter value act as wildcards.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace JalneBex.QcProjects.Tables
{
	public class ConnectionNameColumnFilter : ColumnFilter
	{
		private const string propertyQueryTemplate = "(/connection/@name)[1]";

		private const string conditionTemplate =
			"{0}.value('{1}', 'nvarchar(256)') like {2}";

		private readonly TableColumn connectionConfigColumn;
		private readonly string filterValue;

		public ConnectionNameColumnFilter(TableColumn connectionConfigColumn, string filterValue)
		{
			this.connectionConfigColumn = connectionConfigColumn;
			this.filterValue = filterValue;
		}

		public TableColumn ConnectionConfigColumn
		{
			get { return connectionConfigColumn; }
		}

		public override string BuildFilterExpression(string sqlParamOffsetString,
		                                             IList<SqlParameter> addSqlParamsHere)
		{
			string sqlParamName = connectionConfigColumn.ValueString + sqlParamOffsetString;
			addSqlParamsHere.Add(new SqlParameter(sqlParamName, filterValue));
			// The [1] in the path yields a single node, which the SQL Server xml value() method
			// needs; the value is read as nvarchar(256) before comparison.
			return string.Format(conditionTemplate, connectionConfigColumn.Name, propertyQueryTemplate,
				sqlParamName);
		}
	}
}
