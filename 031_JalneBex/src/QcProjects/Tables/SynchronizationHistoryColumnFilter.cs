namespace JalneBex.QcProjects.Tables
{
    using System.Collections.Generic;
    using System.Data.SqlClient;

    /// <summary>
    /// Represents filter restriction for table column select operation
    /// </summary>
    public abstract class ColumnFilter
    {
        /// <summary>
        /// Returns an SQL-statement to get filtered data
        /// </summary>
        /// <param name="sqlParamOffsetString">Base name that is used to create unique sql parameter name</param>
        /// <param name="addSqlParamsHere">Refernce to list of parameters that are used in produced SqlStatement</param>
        /// <returns>SQL-statement with filtering condition</returns>
        public abstract string BuildFilterExpression(string sqlParamOffsetString, IList<SqlParameter> addSqlParamsHere);
    }


    /// <summary>
    /// Instructs to return no rows (always FALSE) - useful for test purposes
    /// </summary>
    public class AlwaysFalseColumnFilter : ColumnFilter
    {
        /// <summary>
        /// The private constructor means Instance is the only instance.
        /// </summary>
        private AlwaysFalseColumnFilter()
        { }

        /// <summary>
        /// Returns a singleton instance of this class
        /// </summary>
        public static readonly AlwaysFalseColumnFilter Instance = new AlwaysFalseColumnFilter();

        /// <summary>
        /// Returns an SQL-statement to get filtered data
        /// </summary>
        /// <param name="sqlParamOffsetString">Base name that is used to create unique sql parameter name</param>
        /// <param name="addSqlParamsHere">Refernce to list of parameters that are used in produced SqlStatement</param>
        /// <returns>SQL-statement with filtering condition</returns>
        public override string BuildFilterExpression(string sqlParamOffsetString, IList<SqlParameter> addSqlParamsHere)
        {
            // The condition is constant, so no SQL parameters are added and the offset string is
            // not used.
            return "1=0";
        }
    }
}
