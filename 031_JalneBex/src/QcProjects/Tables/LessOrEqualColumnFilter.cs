/*
 * Column <= value comparison, rendered and bound by ColumnValueFilter like its siblings.
 */
using System.Data.SqlClient;

namespace JalneBex.QcProjects.Tables
{
	public class LessOrEqualColumnFilter : ColumnValueFilter
	{
		public LessOrEqualColumnFilter(TableColumn column, object value) :
			base(column, value, FilterOperator.LessOrEqual)
		{
		}
	}
}
