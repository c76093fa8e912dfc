using System.Collections.Generic;
using System.Data.SqlClient;

namespace Torritix.QuickConnect.QcProjects.Tables
{
    /// <summary>
    /// Filter that checks whether the column has NULL value or not.
    /// </summary>
    public class IsNullColumnFilter : ColumnFilter
    {
        private readonly TableColumn column;

        /// <summary>
        /// Built for key columns whose value is null, since "= NULL" never matches in SQL.
        /// </summary>
        public IsNullColumnFilter(TableColumn column)
        {
            this.column = column;
        }

        /// <summary>
        /// Which column to query the value
        /// </summary>
        public TableColumn Column
        {
            get { return column; }
        }

        /// <summary>
        /// Build filter expression that will be used in a where clause in some form of SQL.
        /// </summary>
        /// <param name="sqlParamOffsetString">
        /// Used to distinguish names of multiple columns representing values for parameterized SQL query.
        /// </param>
        /// <param name="addSqlParamsHere">
        /// A list of used SQL parameters for this filter.
        /// </param>
        /// <returns>
        /// Filter expression.
        /// </returns>
        public override string BuildFilterExpression(string sqlParamOffsetString, IList<SqlParameter> addSqlParamsHere)
        {
            // Adds no SQL parameter and ignores the suffix; the suffix counter of a caller still
            // advances past it.
            return column.NameString + " is null";
        }
    }
}
