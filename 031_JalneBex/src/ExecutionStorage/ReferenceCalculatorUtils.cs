/*
 * Builds optional SQL where-clause fragments that exclude rows matching a list of ignored values:
 * one filters the references dictionary's linked types pair id and the other filters the imported
 * references' object type. Each method turns every value into a not-equal column filter and lets
 * ColumnFilterUtils render the expression and its SqlParameters. It then appends those parameters
 * to the caller's list and returns the text prefixed with 'and ', so the caller must execute its
 * query with that same list.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using JalneBex.QcProjects.Tables;

namespace JalneBex.ExecutionStorage
{
    internal static class ReferenceCalculatorUtils
    {
        /// <summary>
        /// Builds the additional ref dictionary filter.
        /// </summary>
        /// <param name="ignoredTypesPairIds">The ignored types pair ids.</param>
        /// <param name="addSqlParamsHere">The add SQL params here.</param>
        /// <returns></returns>
        public static string BuildAdditionalRefDictionaryFilter(ICollection<Guid> ignoredTypesPairIds, List<SqlParameter> addSqlParamsHere)
        {
            // An empty collection yields an empty string and adds no parameters, so the
            // placeholder it fills simply vanishes. The leading 'and ' in the other branch assumes
            // the fragment follows an existing condition.
            if (ignoredTypesPairIds.Count != 0)
            {
                ColumnFilter[] appendToReferencesResultQueryAdditionalFilters = new ColumnFilter[ignoredTypesPairIds.Count];
                int i = 0;
                foreach (Guid typesPairId in ignoredTypesPairIds)
                {
                    // Example: two ignored pair ids give a two-element array holding one not-equal
                    // filter per id, in the collection's enumeration order.
                    appendToReferencesResultQueryAdditionalFilters[i++] = new NotEqualColumnFilter(ReferencesDictionaryTable.LinkedObjectTypesPairIdColumn, typesPairId);
                }
                SqlParameter[] refDictionaryFilterSqlParams;
                string linkedTypesPairIdsFilter = ColumnFilterUtils.BuildFilterExpression(appendToReferencesResultQueryAdditionalFilters, out refDictionaryFilterSqlParams);
                addSqlParamsHere.AddRange(refDictionaryFilterSqlParams);
                return "and " + linkedTypesPairIdsFilter;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Builds the additional target ref filter.
        /// </summary>
        /// <param name="ignoredTargetTypes">The ignored target types.</param>
        /// <param name="addSqlParamsHere">The add SQL params here.</param>
        /// <returns></returns>
        public static string BuildAdditionalTargetRefFilter(ICollection<string> ignoredTargetTypes, List<SqlParameter> addSqlParamsHere)
        {
            // Same shape as the method above, keyed on the imported references' object type column
            // with string values instead of Guids.
            if (ignoredTargetTypes.Count != 0)
            {
                ColumnFilter[] appendToReferencesResultQueryAdditionalFilters = new ColumnFilter[ignoredTargetTypes.Count];
                int i = 0;
                foreach (string ignoredTargetType in ignoredTargetTypes)
                {
                    appendToReferencesResultQueryAdditionalFilters[i++] = new NotEqualColumnFilter(ImportedReferencesTable.ObjectTypeColumn, ignoredTargetType);
                }
                SqlParameter[] refDictionaryFilterSqlParams;
                string additionalTargetRefsFilter = ColumnFilterUtils.BuildFilterExpression(appendToReferencesResultQueryAdditionalFilters, out refDictionaryFilterSqlParams);
                addSqlParamsHere.AddRange(refDictionaryFilterSqlParams);
                return "and " + additionalTargetRefsFilter;
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
