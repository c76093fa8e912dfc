using System.Collections.Generic;
using System.Data.SqlClient;

namespace Torritix.QuickConnect.QcProjects.Tables
{
    /// <summary>
    /// Filters rows in a table based on a value of a system entry attribute that belongs to column 
    /// which has serialized XML of <see cref="SystemEntry"/>.
    /// </summary>
    /// <remarks>
    /// Filter is using SQL embedded XQuery to check equality of a column value with a value specified in the filter. 
    /// </remarks>
    public class SystemEntryAttributeColumnFilter : ColumnFilter
    {
        /// <summary>
        /// Picks the first value of the first attr element whose name matches under
        /// /systemEntry/attributes.
        /// </summary>
        private const string attributeQueryTemplate = "(/systemEntry/attributes/attr[@name=\"{0}\"]/values/value)[1]";
        /// <summary>
        /// Compared with LIKE as nvarchar(256); values longer than that are cut before matching.
        /// </summary>
        private const string conditionTemplate = "{0}.value('{1}', 'nvarchar(256)') like {2}";

        private readonly string columnName;
        private readonly string attrName;
        private readonly string filterValue;

        /// <summary>
        /// Create system entry attribute column filter
        /// </summary>
        /// <param name="column">Column whose value will be compared with</param>
        /// <param name="attrName">Attribute name</param>
        /// <param name="filterValue">Filter value</param>
        public SystemEntryAttributeColumnFilter(TableColumn column, string attrName, string filterValue)
            : this(column.Name, attrName, filterValue)
        { }

        /// <summary>
        /// Create system entry attribute column filter
        /// </summary>
        /// <param name="columnName">Name of a column whose value will be compared with</param>
        /// <param name="attrName">Attribute name</param>
        /// <param name="filterValue">Filter value</param>
        public SystemEntryAttributeColumnFilter(string columnName, string attrName, string filterValue)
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
            // "@" plus the raw column name plus the suffix, e.g. column Src and "_1_0" give
            // @Src_1_0.
            string sqlParamName = "@" + columnName + sqlParamOffsetString;

            // The value is passed as a parameter, not as SQL text.
            addSqlParamsHere.Add(new SqlParameter(sqlParamName, filterValue));

            // Doubling single quotes keeps the name inside the single-quoted SQL literal; double
            // quotes would end the XQuery string.
            string query = string.Format(attributeQueryTemplate, attrName == null ? null : attrName.Replace("'", "''"));

            // The column name is inserted without quoting.
            return string.Format(conditionTemplate, columnName, query, sqlParamName);
        }
    }
}
