/*
 * Value filter using LIKE, so % and _ in the value are wildcards.
 */
namespace Torritix.QuickConnect.QcProjects.Tables
{
    public class LikeColumnFilter : ColumnValueFilter
    {
        public LikeColumnFilter(TableColumn column, object value) : base(column, value, FilterOperator.Like) { }

    }
}
