/*
 * Value filter that compares the column to its parameter with <.
 */
namespace Torritix.QuickConnect.QcProjects.Tables
{
    public class LessColumnFilter : ColumnValueFilter
    {
        public LessColumnFilter(TableColumn column, object value) : base(column, value, FilterOperator.Less) { }

    }
}
