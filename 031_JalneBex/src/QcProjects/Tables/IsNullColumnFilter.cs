/*
 * Matches rows where the column is NULL; CreateColumnFilters uses it for null key values. No
 * parameter is added and the suffix is ignored.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace JalneBex.QcProjects.Tables
{
	public class IsNullColumnFilter : ColumnFilter
	{
		private readonly TableColumn column;

		public IsNullColumnFilter(TableColumn column)
		{
			this.column = column;
		}

		public TableColumn Column
		{
			get { return column; }
		}

		public override string BuildFilterExpression(
			string sqlParamOffsetString, IList<SqlParameter> addSqlParamsHere)
		{
			return column.NameString + " is null";
		}
	}
}
