/*
 * Builds a SQL condition that reads the name attribute of the root workflow element from an XML
 * column and compares it with LIKE to a parameter, either as given or as a contains match.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Torritix.QuickConnect.QcProjects.Tables
{
    /// <summary>
    /// Filters workflows based on name of a workflow in a xml that belongs to workflow.
    /// </summary>
    public class WorkflowNameColumnFilter : ColumnFilter
    {
        
        private const string propertyQueryTemplate = "(/workflow/@name)[1]";
        private const string conditionTemplate = "{0}.value('{1}', 'nvarchar(256)') like {2}";
        /// <summary>
        /// The contains form wraps the parameter in % wildcards, so a value of abc matches a name
        /// like xabcy.
        /// </summary>
        private const string conditionContainTemplate = "{0}.value('{1}', 'nvarchar(256)') like '%' + {2} + '%' ";

        private readonly TableColumn workflowConfigColumn;
        private readonly string filterValue;
        /// <summary>
        /// This is set at construction and is false by default, which gives a plain LIKE where the
        /// caller's value must carry any wildcards.
        /// </summary>
        private readonly bool isContainFilter;

        public WorkflowNameColumnFilter(TableColumn workflowConfigColumn, string filterValue, bool isContainFilter = false)
        {
            this.workflowConfigColumn = workflowConfigColumn;
            this.filterValue = filterValue;
            this.isContainFilter = isContainFilter;
        }
        
        public TableColumn WorkflowConfigColumn
        {
            get { return workflowConfigColumn;}
        }

        public override string BuildFilterExpression(string sqlParamOffsetString, IList<SqlParameter> addSqlParamsHere)
        {
            // Each call adds exactly one parameter, named from ValueString plus the offset suffix,
            // so callers must pass distinct offsets when several filters share a query.
            string sqlParamName = workflowConfigColumn.ValueString + sqlParamOffsetString;

            addSqlParamsHere.Add(new SqlParameter(sqlParamName, filterValue));
            return string.Format(isContainFilter ? conditionContainTemplate : conditionTemplate, workflowConfigColumn.Name, propertyQueryTemplate, sqlParamName);
        }
    }
}
