/*
 * Matches rows whose column holds a value. It needs no parameter, so it ignores the suffix and
 * adds nothing to the parameter list.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace JalneBex.QcProjects.Tables
{
	public class IsNotNullColumnFilter : ColumnFilter
	{
		private readonly TableColumn column;

		public IsNotNullColumnFilter(TableColumn column)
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
			return column.NameString + " is not null";
		}
	}
}
