/*
 * Abstract base for filters that build a SQL condition string from a parameter offset string and a
 * list to receive SqlParameter objects.
 */
using System.Data.SqlClient;
using System.Collections.Generic;

namespace Torritix.QuickConnect.QcProjects.Tables
{
    public abstract class ColumnFilter
    {
        public abstract string BuildFilterExpression(string sqlParamOffsetString,
            IList<SqlParameter> addSqlParamsHere);
    }
}
