using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace Torritix.QuickConnect.QcProjects.Tables
{
    /// <summary>
    /// Composite filter of <see cref="ColumnFilter">column filters</see> joined by or operator.
    /// </summary>
    public class OrColumnFilter : ColumnFilter
    {
        private readonly ColumnFilter[] andColumnFilters;

        #region Constructors

        /// <summary>
        /// The array is kept, not copied, so later changes to it alter the expression.
        /// </summary>
        public OrColumnFilter(params ColumnFilter[] andColumnFilters)
        {
            this.andColumnFilters = andColumnFilters;
        }

        #endregion

        /// <summary>
        /// Array of <see cref="ColumnFilter">column filters</see> joined by or operator.
        /// </summary>
        public ColumnFilter[] AndColumnFilters
        {
            get { return andColumnFilters; }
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
            // Returns null for an empty array; a caller that joins expressions with "and" would
            // then get an empty operand.
            if (andColumnFilters.Length == 0)
                return null;                        // No filtering

            if (andColumnFilters.Length == 1)
                return andColumnFilters[0].BuildFilterExpression(sqlParamOffsetString, addSqlParamsHere);

            
            // Child suffixes extend the parent's, e.g. "_1" becomes "_1_0" and "_1_1", so names
            // stay unique across nesting.
            int filterIdx = 0;
            // Parentheses keep the "or" terms together when this expression is joined with "and".
            return string.Format("({0})", string.Join(" or ", 
                andColumnFilters.Select(c => c.BuildFilterExpression(sqlParamOffsetString + "_" + filterIdx++, addSqlParamsHere)).ToArray()));
        }
    }
}
