/*
 * Value filter that compares the column to its parameter with <>.
 */
namespace Torritix.QuickConnect.QcProjects.Tables
{
    public class NotEqualColumnFilter : ColumnValueFilter
    {
        public NotEqualColumnFilter(TableColumn column, object value) : base(column, value, FilterOperator.NotEqual) { }

    }
}
