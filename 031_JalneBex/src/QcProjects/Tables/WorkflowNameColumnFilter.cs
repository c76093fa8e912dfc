/*
 * Matches rows whose XML workflow column has a root workflow element whose name attribute is LIKE
 * the filter value; the first matching node is read as nvarchar(256).
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace JalneBex.QcProjects.Tables
{
	public class WorkflowNameColumnFilter : ColumnFilter
	{
		private const string propertyQueryTemplate = "(/workflow/@name)[1]";

		private const string conditionTemplate =
			"{0}.value('{1}', 'nvarchar(256)') like {2}";

		private readonly TableColumn workflowConfigColumn;
		private readonly string filterValue;

		public WorkflowNameColumnFilter(TableColumn workflowConfigColumn, string filterValue)
		{
			this.workflowConfigColumn = workflowConfigColumn;
			this.filterValue = filterValue;
		}

		public TableColumn WorkflowConfigColumn
		{
			get { return workflowConfigColumn; }
		}

		public override string BuildFilterExpression(string sqlParamOffsetString,
		                                             IList<SqlParameter> addSqlParamsHere)
		{
			// Unlike the request and system-entry filters, the parameter name is built from the
			// column's ValueString, as ColumnValueFilter does.
			string sqlParamName = workflowConfigColumn.ValueString + sqlParamOffsetString;
			addSqlParamsHere.Add(new SqlParameter(sqlParamName, filterValue));
			return string.Format(
				conditionTemplate, workflowConfigColumn.Name, propertyQueryTemplate, sqlParamName);
		}
	}
}
