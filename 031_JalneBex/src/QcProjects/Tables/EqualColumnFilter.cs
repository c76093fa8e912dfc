/*
 * Column-equals-value filter; ColumnValueFilter renders it with the = operator.
 */
using System.Data.SqlClient;

namespace JalneBex.QcProjects.Tables
{
	public class EqualColumnFilter : ColumnValueFilter
	{
		public EqualColumnFilter(TableColumn column, object value) :
			base(column, value, FilterOperator.Equal)
		{
		}
	}
}
