/*
 * Column >= value comparison, rendered and bound by ColumnValueFilter like its siblings.
 */
using System.Data.SqlClient;

namespace JalneBex.QcProjects.Tables
{
	public class GreaterOrEqualColumnFilter : ColumnValueFilter
	{
		public GreaterOrEqualColumnFilter(TableColumn column, object value) :
			base(column, value, FilterOperator.GreaterOrEqual)
		{
		}
	}
}
