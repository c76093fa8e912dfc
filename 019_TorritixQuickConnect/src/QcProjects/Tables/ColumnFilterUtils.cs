using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;

using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.QcProjects.Tables
{
    /// <summary>
    /// Extension methods that turn filters and key values into column filters and join them into
    /// one parameterized WHERE fragment.
    /// </summary>
    public static class ColumnFilterUtils
    {
        #region Public methods

        /// <summary>
        /// Build a set of <see cref="ColumnFilter" /> objects for the <see cref="TableColumn">table columns</see>
        /// which represent SystemEntry attributes/property.
        /// </summary>
        /// <param name="propertyFilters">Property filters</param>
        /// <param name="systemEntryColumn">
        /// <see cref="TableColumn">Table column</see> that contains SystemEntry serialized in XML format.
        /// </param>
        /// <returns>
        /// Set of <see cref="ColumnFilter" /> objects for the <see cref="TableColumn">table columns</see>
        /// which represent SystemEntry attributes/property.
        /// </returns>
        public static IEnumerable<ColumnFilter> CreateSystemEntryColumnFilters(
            this IEnumerable<PropertyFilter> propertyFilters, TableColumn systemEntryColumn)
        {
            // Passes only the column name on, so a null column throws here rather than later.
            return CreateSystemEntryColumnFilters(propertyFilters, systemEntryColumn.Name);
        }

        /// <summary>
        /// Build a set of <see cref="ColumnFilter" /> objects for the <see cref="TableColumn">table columns</see>
        /// which represent SystemEntry attributes/property.
        /// </summary>
        /// <param name="propertyFilters">Property filters</param>
        /// <param name="systemEntryColumnName">
        /// Column name for the <see cref="TableColumn">table column</see> 
        /// that contains SystemEntry serialized in XML format.
        /// </param>
        /// <returns>
        /// Set of <see cref="ColumnFilter" /> objects for the <see cref="TableColumn">table columns</see>
        /// which represent SystemEntry attributes/property.
        /// </returns>
        public static IEnumerable<ColumnFilter> CreateSystemEntryColumnFilters(
            this IEnumerable<PropertyFilter> propertyFilters, string systemEntryColumnName)
        {
            // Lazy: each filter is mapped only when the result is enumerated, so a
            // NotSupportedException for an unknown property source surfaces at that point, not at
            // this call.
            return propertyFilters.Select(filter => CreateSystemEntryColumnFilter(filter, systemEntryColumnName));
        }

        /// <summary>
        /// Build a set of <see cref="ColumnFilter" /> objects for the <see cref="TableColumn">table columns</see>
        /// which represent Operation/Request attributes/property.
        /// </summary>
        /// <param name="propertyFilters">Property filters</param>
        /// <param name="srcObjColumn">
        /// <see cref="TableColumn">Table column</see> that contains source object of operation 
        /// serialized in XML format.
        /// </param>
        /// <param name="dstObjColumn">
        /// <see cref="TableColumn">Table column</see> that contains destination object of operation
        /// serialized in XML format.
        /// </param>
        /// <param name="requestColumn">
        /// <see cref="TableColumn">Table column</see> that contains request serialized in XML format.
        /// </param>
        /// <param name="backSyncRequestColumn">
        /// <see cref="TableColumn">Table column</see> that contains backsync request serialized in XML format.
        /// </param>
        /// <returns>
        /// Set of <see cref="ColumnFilter" /> objects for the <see cref="TableColumn">table columns</see>
        /// which represent Operation/Request attributes/property.
        /// </returns>
        public static IEnumerable<ColumnFilter> CreateOperationColumnFilters(
            this IEnumerable<OperationPropertyFilter> propertyFilters,
            TableColumn srcObjColumn, TableColumn dstObjColumn,
            TableColumn requestColumn, TableColumn backSyncRequestColumn)
        {
            // A null column means that side is not filtered; its name stays null and the matching
            // flag of each filter is then ignored.
            var srcObjColumnName = srcObjColumn != null ? srcObjColumn.Name : null;
            var dstObjColumnName = dstObjColumn != null ? dstObjColumn.Name : null;
            var requestColumnName = requestColumn != null ? requestColumn.Name : null;
            var backSyncRequestColumnName = backSyncRequestColumn != null ? backSyncRequestColumn.Name : null;
            return CreateOperationColumnFilters(propertyFilters, srcObjColumnName, dstObjColumnName,
                                                requestColumnName, backSyncRequestColumnName);
        }

        /// <summary>
        /// Build a set of <see cref="ColumnFilter" /> objects for the <see cref="TableColumn">table columns</see>
        /// which represent Operation/Request attributes/property.
        /// </summary>
        /// <param name="propertyFilters">Property filters</param>
        /// <param name="srcObjColumnName">
        /// Column name for the <see cref="TableColumn">table column</see> that contains source object of operation
        /// serialized in XML format.
        /// </param>
        /// <param name="dstObjColumnName">
        /// Column name for the <see cref="TableColumn">table column</see> that contains destintation object 
        /// of operation serialized in XML format.
        /// </param>
        /// <param name="requestColumnName">
        /// Column name for the <see cref="TableColumn">table column</see> that contains request 
        /// serialized in XML format.
        /// </param>
        /// <param name="backSyncRequestColumnName">
        /// Column name for the <see cref="TableColumn">table column</see> that contains backsync request 
        /// serialized in XML format.
        /// </param>
        /// <returns>
        /// Set of <see cref="ColumnFilter" /> objects for the <see cref="TableColumn">table columns</see>
        /// which represent Operation/Request attributes/property.
        /// </returns>
        public static IEnumerable<ColumnFilter> CreateOperationColumnFilters(
            this IEnumerable<OperationPropertyFilter> propertyFilters,
            string srcObjColumnName, string dstObjColumnName,
            string requestColumnName, string backSyncRequestColumnName)
        {
            // Lazy like the system entry variant; every property filter yields exactly one column
            // filter, and these are later joined by "and".
            return propertyFilters.Select(filter =>
                                          CreateOperationColumnFilter(filter, srcObjColumnName, dstObjColumnName,
                                                                      requestColumnName, backSyncRequestColumnName));
        }

        /// <summary>
        /// Create array of <see cref="ColumnFilter" /> representing comparison of primary key columns of 
        /// the managed table with specified values. If value is null, the set NULL comparison is created.
        /// </summary>
        /// <param name="columnsWithValues">
        /// Array of primary key columns of the managed table and corresponding values 
        /// that identify the row of the table.
        /// </param>
        /// <param name="whereColumns">Columns whose values will be used to create column filters</param>
        /// <returns>
        /// Array of <see cref="ColumnFilter" /> filter representing comparison of primary key columns of 
        /// the managed table with specified values. If value is null, the set NULL comparison is created.
        /// </returns>
        public static ColumnFilter[] CreateColumnFilters(this ColumnWithValueCollection columnsWithValues, TableColumn[] whereColumns)
        {
            // One filter per where column, in the order of whereColumns, not the order of the
            // collection.
            var columnFilters = new ColumnFilter[whereColumns.Length];

            for (var i = 0; i < whereColumns.Length; i++)
            {
                var whereColumn = whereColumns[i];
                // The indexer is keyed by TableColumn, so every where column must be present in
                // columnsWithValues.
                var columnWithValue = columnsWithValues[whereColumn];
                // SQL "= NULL" never matches, so a null key value becomes an "is null" test that
                // takes no parameter.
                if (columnWithValue.Value == null)
                    columnFilters[i] = new IsNullColumnFilter(whereColumn);
                else
                    columnFilters[i] = new EqualColumnFilter(whereColumn, columnWithValue.Value);
            }

            return columnFilters;
        }

        /// <summary>
        /// Create and gather filter expression that is formed by conjunctions of array elements' 
        /// filter expression by logical operator &quot;and&quot;.
        /// </summary>
        /// <param name="columnFilters">Array of column filters</param>
        /// <param name="sqlParams">
        /// Created SQL parameters for use in parameterized SQL queries. 
        /// If column filters don't contain filter expressions with sql parameters, 
        /// an empty array is returned.
        /// </param>
        /// <returns>
        /// Filter expression that is formed by conjunctions of array elements' 
        /// filter expression by logical operator &quot;and&quot;.
        /// </returns>
        public static string BuildFilterExpression(this ColumnFilter[] columnFilters, out SqlParameter[] sqlParams)
        {
            string filterExpr;
            // No filters yields a null expression and an empty parameter array; callers must then
            // omit the WHERE clause altogether.
            if (columnFilters.Length == 0)
            {
                sqlParams = EmptyArray<SqlParameter>.Instance;
                return null;
            }

            var sqlParamsList = new List<SqlParameter>(columnFilters.Length);

            filterExpr = null;
            // A single filter still gets the suffix "_0", so its parameter names match those the
            // first filter would get in a longer list.
            if (columnFilters.Length == 1)
            {
                filterExpr = columnFilters[0].BuildFilterExpression("_0", sqlParamsList);
            }
            else
            {
                // The counter is captured and incremented as Select enumerates, which ToArray
                // forces here, giving suffixes "_0", "_1", "_2" and so parameter names unique per
                // filter.
                var filterIdx = 0;
                filterExpr = string.Join(" and ", 
                    columnFilters.Select(c => c.BuildFilterExpression("_" + filterIdx++, sqlParamsList)).ToArray());
            }

            // Filters append their parameters to the shared list while the expression is built, so
            // the list is only complete after the join.
            sqlParams = sqlParamsList.ToArray();
            return filterExpr;
        }

        #endregion

        #region Private methods


        /// <summary>
        /// Combines the sides a property filter applies to with "or", so a row matches if any
        /// selected side matches.
        /// </summary>
        private static ColumnFilter CreateOperationColumnFilter(this OperationPropertyFilter propertyFilter,
            string srcObjColumnName, string dstObjColumnName, string requestColumnName, string backSyncRequestColumnName)
        {
            var valueFilters = propertyFilter.CreateAndColumnFilters(srcObjColumnName, dstObjColumnName, requestColumnName, backSyncRequestColumnName).ToArray();

            // An empty set of sides must match nothing rather than everything, hence the
            // always-false filter; one side needs no OR wrapper.
            switch (valueFilters.Length)
            {
                case 0: return AlwaysFalseColumnFilter.Instance;
                case 1: return valueFilters[0];
                default: return new OrColumnFilter(valueFilters);
            }
        }

        /// <summary>
        /// Checks FilteredSide as bit flags, so one filter may yield up to four side filters, in
        /// the order source, destination, request, back sync request.
        /// </summary>
        private static IEnumerable<ColumnFilter> CreateAndColumnFilters(this OperationPropertyFilter propertyFilter,
            string srcObjColumnName, string dstObjColumnName, string requestColumnName, string backSyncRequestColumnName)
        {
            if (srcObjColumnName != null && (propertyFilter.FilteredSide & OperationSide.SourceObject) != 0)
                yield return CreateSystemEntryColumnFilter(propertyFilter.Filter, srcObjColumnName);

            if (dstObjColumnName != null && (propertyFilter.FilteredSide & OperationSide.TargetObject) != 0)
                yield return CreateSystemEntryColumnFilter(propertyFilter.Filter, dstObjColumnName);

            if (requestColumnName != null && (propertyFilter.FilteredSide & OperationSide.Request) != 0)
                yield return CreateRequestColumnFilter(propertyFilter.Filter, requestColumnName);

            if (backSyncRequestColumnName != null && (propertyFilter.FilteredSide & OperationSide.BackSyncRequest) != 0)
                yield return CreateRequestColumnFilter(propertyFilter.Filter, backSyncRequestColumnName);
        }




        /// <summary>
        /// Attribute filters search the attributes list of the system entry XML; property filters
        /// read an XML attribute of its root element.
        /// </summary>
        private static ColumnFilter CreateSystemEntryColumnFilter(this PropertyFilter propertyFilter, string systemEntryColumnName)
        {
            switch (propertyFilter.PropertyDescriptor.PropertySource)
            {
                case QcPropertySource.Attribute: return new SystemEntryAttributeColumnFilter(systemEntryColumnName, propertyFilter.PropertyDescriptor.PropertyName, propertyFilter.FilterValue);
                case QcPropertySource.Property: return new SystemEntryPropertyColumnFilter(systemEntryColumnName, propertyFilter.PropertyDescriptor.PropertyName, propertyFilter.FilterValue);
                default: throw new NotSupportedException("Not supported property source.");
            }
        }

        /// <summary>
        /// The same split as the system entry case, run against request XML.
        /// </summary>
        private static ColumnFilter CreateRequestColumnFilter(this PropertyFilter propertyFilter, string requestColumnName)
        {
            switch (propertyFilter.PropertyDescriptor.PropertySource)
            {
                case QcPropertySource.Attribute: return new RequestAttributeColumnFilter(requestColumnName, propertyFilter.PropertyDescriptor.PropertyName, propertyFilter.FilterValue);
                case QcPropertySource.Property: return new RequestPropertyColumnFilter(requestColumnName, propertyFilter.PropertyDescriptor.PropertyName, propertyFilter.FilterValue);
                default: throw new NotSupportedException("Not supported property source.");
            }
        }


        #endregion
    }
}
