/*
 * Value filter that compares the column to its parameter with >=.
 */
namespace Torritix.QuickConnect.QcProjects.Tables
{
    public class GreaterOrEqualColumnFilter : ColumnValueFilter
    {
        public GreaterOrEqualColumnFilter(TableColumn column, object value) : base(column, value, FilterOperator.GreaterOrEqual) { }

    }
}
