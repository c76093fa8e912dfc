/*
 * Matches rows whose XML request column holds an attribute with the given name whose first value
 * is LIKE the bound filter value. The column is referenced by name, and both constructors reduce a
 * TableColumn to that name.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace JalneBex.QcProjects.Tables
{
	public class RequestAttributeColumnFilter : ColumnFilter
	{
		private const string attributeQueryTemplate =
			"(/request/qcAttributeCollection/qcAttribute[@name=\"{0}\"]/values/value)[1]";

		private const string conditionTemplate =
			"{0}.value('{1}', 'nvarchar(256)') like {2}";

		private readonly string columnName;
		private readonly string attrName;
		private readonly string filterValue;

		public RequestAttributeColumnFilter(TableColumn column, string attrName, string filterValue) :
			this(column.Name, attrName, filterValue)
		{
		}

		public RequestAttributeColumnFilter(string columnName, string attrName, string filterValue)
		{
			this.columnName = columnName;
			this.attrName = attrName;
			this.filterValue = filterValue;
		}

		public string ColumnName
		{
			get { return columnName; }
		}

		public string AttributeName
		{
			get { return attrName; }
		}

		public override string BuildFilterExpression(string sqlParamOffsetString,
		                                             IList<SqlParameter> addSqlParamsHere)
		{
			string sqlParamName = "@" + columnName + sqlParamOffsetString;
			addSqlParamsHere.Add(new SqlParameter(sqlParamName, filterValue));
			// Single quotes in the name are doubled because the path sits inside a single-quoted
			// SQL literal; a null name becomes empty. Example: column "Req" with suffix "_0" gives
			// parameter "@Req_0".
			string attrQuery = string.Format(attributeQueryTemplate, (attrName ?? string.Empty).Replace("'", "''"));
			return string.Format(conditionTemplate, columnName, attrQuery, sqlParamName);
		}
	}
}
