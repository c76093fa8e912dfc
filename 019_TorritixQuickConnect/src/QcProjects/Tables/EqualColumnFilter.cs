/*
 * Value filter that compares the column to its parameter with =.
 */
namespace Torritix.QuickConnect.QcProjects.Tables
{
    public class EqualColumnFilter : ColumnValueFilter
    {
        public EqualColumnFilter(TableColumn column, object value) : base(column, value, FilterOperator.Equal) { }

    }
}
