/*
 * Strict greater-than comparison of a column with a parameter-bound value.
 */
using System.Data.SqlClient;

namespace JalneBex.QcProjects.Tables
{
	public class GreaterColumnFilter : ColumnValueFilter
	{
		public GreaterColumnFilter(TableColumn column, object value) :
			base(column, value, FilterOperator.Greater)
		{
		}
	}
}
