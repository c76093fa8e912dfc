/*
 * Value filter that compares the column to its parameter with >.
 */
namespace Torritix.QuickConnect.QcProjects.Tables
{
    public class GreaterColumnFilter : ColumnValueFilter
    {
        public GreaterColumnFilter(TableColumn column, object value) : base(column, value, FilterOperator.Greater) { }

    }
}
