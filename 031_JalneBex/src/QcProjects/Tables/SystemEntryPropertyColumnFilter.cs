/*
 * Matches rows whose XML system-entry column has a root systemEntry element whose attribute named
 * by propertyName is LIKE the bound filter value, so the value may carry % and _ wildcards.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace JalneBex.QcProjects.Tables
{
	public class SystemEntryPropertyColumnFilter : ColumnFilter
	{
		private const string propertyQueryTemplate = "(/systemEntry/@{0})[1]";

		private const string conditionTemplate =
			"{0}.value('{1}', 'nvarchar(256)') like {2}";

		private readonly string columnName;
		private readonly string propertyName;
		private readonly string filterValue;

		public SystemEntryPropertyColumnFilter(TableColumn column, string propertyName, string filterValue) :
			this(column.Name, propertyName, filterValue)
		{
		}

		public SystemEntryPropertyColumnFilter(string columnName, string propertyName, string filterValue)
		{
			this.columnName = columnName;
			this.propertyName = propertyName;
			this.filterValue = filterValue;
		}

		public string ColumnName
		{
			get { return columnName; }
		}

		public string PropertyName
		{
			get { return propertyName; }
		}

		public override string BuildFilterExpression(string sqlParamOffsetString,
		                                             IList<SqlParameter> addSqlParamsHere)
		{
			string sqlParamName = "@" + columnName + sqlParamOffsetString;
			addSqlParamsHere.Add(new SqlParameter(sqlParamName, filterValue));
			// The parameter name is "@" plus the column name plus the suffix; single quotes in the
			// property name are doubled because the path is embedded in a single-quoted SQL
			// literal. Example: property "id" gives "(/systemEntry/@id)[1]".
			string propQuery = string.Format(propertyQueryTemplate, (propertyName ?? string.Empty).Replace("'", "''"));
			return string.Format(conditionTemplate, columnName, propQuery, sqlParamName);
		}
	}
}
