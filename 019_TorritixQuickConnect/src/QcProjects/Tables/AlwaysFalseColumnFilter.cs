/*
 * Implements ColumnFilter as a single shared instance, since the constructor is private, whose
 * expression is always the SQL condition 1=0, matching no rows; it ignores both arguments and adds
 * no parameters.
 */
using System.Data.SqlClient;
using System.Collections.Generic;

namespace Torritix.QuickConnect.QcProjects.Tables
{
    /// <summary>
    /// FALSE
    /// </summary>
    public class AlwaysFalseColumnFilter : ColumnFilter
    {
        public static readonly AlwaysFalseColumnFilter Instance = new AlwaysFalseColumnFilter();

        AlwaysFalseColumnFilter()
        {
        }

        public override string BuildFilterExpression(string sqlParamOffsetString,
            IList<SqlParameter> addSqlParamsHere)
        {
            return "1=0";
        }
    }
}
