using System;
using System.Collections.Generic;

using System.Data.SqlClient;

namespace Torritix.QuickConnect.QcProjects.Tables
{
    /// <summary>
    /// Filter on column with comparison logic described by operator between column values and 
    /// values of the filter.
    /// </summary>
    public abstract class ColumnValueFilter : ColumnFilter
    {
        /// <summary>
        /// Like and LikeContains both emit LIKE; LikeContains also wraps the parameter in '%'
        /// wildcards on the SQL side.
        /// </summary>
        protected enum FilterOperator
        {
            Equal, NotEqual, Greater, GreaterOrEqual, Less, LessOrEqual, Like, LikeContains
        }

        private readonly TableColumn column;
        private readonly object columnValue;
        private readonly FilterOperator filterOperator;

        protected ColumnValueFilter(TableColumn column, object value, FilterOperator filterOperator)
        {
            this.column = column;
            this.columnValue = value;
            this.filterOperator = filterOperator;
        }

        /// <summary>
        /// Table column
        /// </summary>
        public TableColumn Column
        {
            get { return column; }
        }

        /// <summary>
        /// Value to filter by
        /// </summary>
        public object Value
        {
            get { return columnValue; }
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
            // The suffix keeps names distinct when one column appears in several filters, e.g.
            // ValueString plus "_0" and plus "_1".
            var sqlParamName = column.ValueString + sqlParamOffsetString;
            // Typed from the column's DbType rather than inferred from the value.
            var sqlParam = new SqlParameter(sqlParamName, column.DbType);
            sqlParam.Value = columnValue;

            addSqlParamsHere.Add(sqlParam);

            // Equal gives name, "=", parameter with no spaces; LIKE carries its own spaces.
            return (column.NameString + GetFilterOperatorString(filterOperator)) + GetParam(sqlParamName, filterOperator);
        }

        private static string GetFilterOperatorString(FilterOperator filterOperator)
        {
            switch (filterOperator)
            {
                case FilterOperator.Equal:
                    return "=";
                case FilterOperator.NotEqual:
                    return "<>";
                case FilterOperator.Greater:
                    return ">";
                case FilterOperator.GreaterOrEqual:
                    return ">=";
                case FilterOperator.Less:
                    return "<";
                case FilterOperator.LessOrEqual:
                    return "<=";
                case FilterOperator.Like:
                case FilterOperator.LikeContains:
                    return " LIKE ";
                default:
                    throw new InvalidOperationException();
            }
        }

        private string GetParam(string sqlParamName, FilterOperator filterOperator)
        {
            switch (filterOperator)
            {
                case FilterOperator.LikeContains:
                    // The wildcards are joined in SQL, so the value itself stays unchanged and its
                    // own % or _ still act as wildcards.
                    return string.Format("'%' + {0} + '%'", sqlParamName);
                default:
                    return sqlParamName;
            }
        }
    }
}
