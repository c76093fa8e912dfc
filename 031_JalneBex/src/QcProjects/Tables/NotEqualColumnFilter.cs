/*
 * Column <> value comparison; rows with NULL in the column never match.
 */
using System.Data.SqlClient;

namespace JalneBex.QcProjects.Tables
{
	public class NotEqualColumnFilter : ColumnValueFilter
	{
		public NotEqualColumnFilter(TableColumn column, object value) :
			base(column, value, FilterOperator.NotEqual)
		{
		}
	}
}
