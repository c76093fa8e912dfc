/*
 * Value filter using LIKE with the parameter wrapped in '%' on both sides.
 */
namespace Torritix.QuickConnect.QcProjects.Tables
{
    public class LikeContainsColumnFilter : ColumnValueFilter
    {
        public LikeContainsColumnFilter(TableColumn column, object value) : base(column, value, FilterOperator.LikeContains) { }

    }
}
