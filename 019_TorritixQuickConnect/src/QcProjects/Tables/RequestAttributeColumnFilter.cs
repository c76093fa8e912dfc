using System.Collections.Generic;
using System.Data.SqlClient;

namespace Torritix.QuickConnect.QcProjects.Tables
{
    /// <summary>
    /// Filters rows in a table based on a value of a request attribute that belongs to column 
    /// which has serialized XML of <see cref="Request"/>.
    /// </summary>
    /// <remarks>
    /// Filter is using SQL embedded XQuery to check equality of a column value with a value specified in the filter. 
    /// </remarks>
    public class RequestAttributeColumnFilter : ColumnFilter
    {
        /// <summary>
        /// Picks the first value of the first attr element whose name matches under
        /// /request/attributes.
        /// </summary>
        private const string attributeQueryTemplate = "(/request/attributes/attr[@name=\"{0}\"]/values/value)[1]";
        /// <summary>
        /// Compared as nvarchar(256) with LIKE, so the filter value is a pattern and longer values
        /// are cut before matching.
        /// </summary>
        private const string conditionTemplate = "{0}.value('{1}', 'nvarchar(256)') like {2}";

        private readonly string columnName;
        private readonly string attrName;
        private readonly string filterValue;

        /// <summary>
        /// Create request attribute column filter
        /// </summary>
        /// <param name="column">Column whose value will be compared with</param>
        /// <param name="attrName">Attribute name</param>
        /// <param name="filterValue">Filter value</param>
        public RequestAttributeColumnFilter(TableColumn column, string attrName, string filterValue)
            : this(column.Name, attrName, filterValue)
        { }

        /// <summary>
        /// Create request attribute column filter
        /// </summary>
        /// <param name="columnName">Name of a column whose value will be compared with</param>
        /// <param name="attrName">Attribute name</param>
        /// <param name="filterValue">Filter value</param>
        public RequestAttributeColumnFilter(string columnName, string attrName, string filterValue)
        {
            this.columnName = columnName;
            this.attrName = attrName;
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
        /// Attribute name
        /// </summary>
        public string AttributeName
        {
            get { return attrName; }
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
            // Prefixes "@" to the raw column name, unlike the ValueString based filters; the name
            // must form a valid SQL parameter name.
            string sqlParamName = "@" + columnName + sqlParamOffsetString;

            // The value goes in a parameter; only the attribute name is put into the query text.
            addSqlParamsHere.Add(new SqlParameter(sqlParamName, filterValue));

            // Doubling single quotes keeps the name from closing the quoted XQuery literal in SQL;
            // a double quote in it still ends the XQuery string.
            string propertyQuery = string.Format(attributeQueryTemplate, attrName == null ? null : attrName.Replace("'", "''"));

            // The column name goes into the SQL as is.
            return string.Format(conditionTemplate, columnName, propertyQuery, sqlParamName);
        }
    }
}
