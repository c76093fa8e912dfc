using System.Collections.Generic;
using System.Data.SqlClient;

namespace Torritix.QuickConnect.QcProjects.Tables
{
    /// <summary>
    /// Filters rows in a table based on a value of a request property that belongs to column 
    /// which has serialized XML of <see cref="Request"/>.
    /// </summary>
    /// <remarks>
    /// Filter is using SQL embedded XQuery to check equality of a column value with a value specified in the filter. 
    /// </remarks>
    public class RequestPropertyColumnFilter : ColumnFilter
    {
        /// <summary>
        /// Reads the first attribute of that name on the root request element.
        /// </summary>
        private const string propertyQueryTemplate = "(/request/@{0})[1]";
        /// <summary>
        /// LIKE on nvarchar(256), so wildcards in the filter value apply.
        /// </summary>
        private const string conditionTemplate = "{0}.value('{1}', 'nvarchar(256)') like {2}";

        private readonly string columnName;
        private readonly string propertyName;
        private readonly string filterValue;

        /// <summary>
        /// Create request property column filter
        /// </summary>
        /// <param name="column">Column whose value will be compared with</param>
        /// <param name="propertyName">Property name</param>
        /// <param name="filterValue">Filter value</param>
        public RequestPropertyColumnFilter(TableColumn column, string propertyName, string filterValue)
            : this(column.Name, propertyName, filterValue) { }

        /// <summary>
        /// Create request property column filter
        /// </summary>
        /// <param name="columnName">Name of a column whose value will be compared with</param>
        /// <param name="propertyName">Property name</param>
        /// <param name="filterValue">Filter value</param>
        public RequestPropertyColumnFilter(string columnName, string propertyName, string filterValue)
        {
            this.columnName = columnName;
            this.propertyName = propertyName;
            this.filterValue = filterValue;
        }

        /// <summary>
        /// Name of the column whose value will be compared to the value in the column filter
        /// </summary>
        public string ColumnName
        {
            get { return columnName; }
        }

        /// <summary>
        /// Property name
        /// </summary>
        public string PropertyName

        {
            get { return propertyName; }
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
            // "@" plus the raw column name plus the suffix, e.g. column Req and "_0" give @Req_0.
            string sqlParamName = "@" + columnName + sqlParamOffsetString;

            // The filter value travels as a parameter and never enters the SQL text.
            addSqlParamsHere.Add(new SqlParameter(sqlParamName, filterValue));

            // Single quotes are doubled because the query sits inside a single-quoted SQL literal;
            // the name also forms an XPath attribute step.
            string query = string.Format(propertyQueryTemplate, propertyName == null ? null : propertyName.Replace("'", "''"));

            // The column name is inserted without quoting.
            return string.Format(conditionTemplate, columnName, query, sqlParamName);
        }
    }
}
