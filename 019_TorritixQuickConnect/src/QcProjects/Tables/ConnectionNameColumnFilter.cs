/*
 * Builds a SQL condition that reads the name attribute of the root connection element from an XML
 * column as nvarchar(256) and matches it with LIKE against a parameter.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Torritix.QuickConnect.QcProjects.Tables
{
    /// <summary>
    /// Filters connections based on name of a connection in a xml that belongs to connection.
    /// </summary>
    public class ConnectionNameColumnFilter : ColumnFilter
    {
        private const string propertyQueryTemplate = "(/connection/@name)[1]";
        private const string conditionTemplate = "{0}.value('{1}', 'nvarchar(256)') like {2}";

        private readonly TableColumn connectionConfigColumn;
        private readonly string filterValue;

        public ConnectionNameColumnFilter(TableColumn connectionConfigColumn, string filterValue)
        {
            this.connectionConfigColumn = connectionConfigColumn;
            this.filterValue = filterValue;
        }

        public TableColumn ConnectionConfigColumn
        {
            get { return connectionConfigColumn; }
        }

        /// <summary>
        /// The filter value goes in as a SqlParameter rather than being inlined, so any % or _ in
        /// it still act as LIKE wildcards. The parameter name is the column's ValueString plus the
        /// offset suffix, such as "_0".
        /// </summary>
        public override string BuildFilterExpression(string sqlParamOffsetString, IList<SqlParameter> addSqlParamsHere)
        {
            string sqlParamName = connectionConfigColumn.ValueString + sqlParamOffsetString;

            addSqlParamsHere.Add(new SqlParameter(sqlParamName, filterValue));

            return string.Format(conditionTemplate, connectionConfigColumn.Name, propertyQueryTemplate, sqlParamName);
        }
    }
}
