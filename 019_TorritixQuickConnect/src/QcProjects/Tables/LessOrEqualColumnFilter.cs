/*
 * Value filter that compares the column to its parameter with <=.
 */
namespace Torritix.QuickConnect.QcProjects.Tables
{
    public class LessOrEqualColumnFilter : ColumnValueFilter
    {
        public LessOrEqualColumnFilter(TableColumn column, object value) : base(column, value, FilterOperator.LessOrEqual) { }

    }
}
