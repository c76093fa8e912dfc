/*
 * Matches rows whose XML system-entry column holds the named attribute with a value LIKE the
 * filter, either in the entry's own attribute collection or in that of its object identifier. Only
 * the first value of each is compared.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace JalneBex.QcProjects.Tables
{
	public class SystemEntryAttributeColumnFilter : ColumnFilter
	{
		private const string attributeQueryTemplate =
			"(/systemEntry/qcAttributeCollection/qcAttribute[@name=\"{0}\"]/values/value)[1]";

		private const string objectIdQueryTemplate =
			"(/systemEntry/qcObjectIdentifier/qcAttributeCollection/qcAttribute[@name=\"{0}\"]/values/value)[1]";

		private const string conditionTemplate =
			"({0}.value('{1}', 'nvarchar(256)') like {3} or {0}.value('{2}', 'nvarchar(256)') like {3})";

		private readonly string columnName;
		private readonly string attrName;
		private readonly string filterValue;

		public SystemEntryAttributeColumnFilter(TableColumn column, string attrName, string filterValue) :
			this(column.Name, attrName, filterValue)
		{
		}

		public SystemEntryAttributeColumnFilter(string columnName, string attrName, string filterValue)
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
			string escapedAttrName = (attrName ?? string.Empty).Replace("'", "''");
			string attrQuery = string.Format(attributeQueryTemplate, escapedAttrName);
			string objIdQuery = string.Format(objectIdQueryTemplate, escapedAttrName);
			// Both XQuery paths share the escaped name, and the condition references one parameter
			// twice, so only one SqlParameter is added; the parentheses keep the inner "or"
			// grouped when ANDed with other filters.
			return string.Format(conditionTemplate, columnName, attrQuery, objIdQuery, sqlParamName);
		}
	}
}
