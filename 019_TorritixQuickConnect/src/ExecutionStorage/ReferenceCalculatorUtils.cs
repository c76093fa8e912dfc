/*
 * Builds optional SQL fragments that extend a caller's where clause and appends their
 * SqlParameters to the caller's list. An empty input collection returns an empty string and adds
 * no parameters. Callers can therefore place the result into a query whatever it contains.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Torritix.QuickConnect.QcProjects.Tables;

namespace Torritix.QuickConnect.ExecutionStorage
{
  internal static class ReferenceCalculatorUtils
  {
    public static string BuildAdditionalMappingDictionaryFilter(ICollection<Guid> ignoredTypesPairIds, List<SqlParameter> addSqlParamsHere)
    {
      if (ignoredTypesPairIds.Count == 0)
        return string.Empty;

      ColumnFilter[] colFilters = new ColumnFilter[ignoredTypesPairIds.Count];
      int index = 0;
      foreach (Guid pairId in ignoredTypesPairIds)
      {
        // Each ignored pair id becomes one not-equal condition on the mapping dictionary's linked
        // types pair id column.
        colFilters[index++] = new NotEqualColumnFilter(MappingDictionaryTable.LinkedObjectTypesPairIdColumn, pairId);
      }

      SqlParameter[] filterParams;
      string retValue = ColumnFilterUtils.BuildFilterExpression(colFilters, out filterParams);
      addSqlParamsHere.AddRange(filterParams);

      // The leading "and" lets the fragment follow an existing where condition directly.
      return "and " + retValue;
    }

    public static string BuildAdditionalTargetRefFilter(ICollection<string> ignoredTargetTypes, List<SqlParameter> addSqlParamsHere, bool invertIgnoreTypesList)
    {
      if (ignoredTargetTypes.Count == 0)
        return string.Empty;

      ColumnFilter[] colFilters = new ColumnFilter[ignoredTargetTypes.Count];
      int index = 0;
      string retValue;
      SqlParameter[] filterParams;
      
      // In normal mode each listed type gets a not-equal condition, so references of those object
      // types are excluded.
      if (!invertIgnoreTypesList)
      {
        foreach (string ignoreType in ignoredTargetTypes)
        {
          colFilters[index++] = new NotEqualColumnFilter(ImportedReferencesTable.ObjectTypeColumn, ignoreType);
        }
        retValue = ColumnFilterUtils.BuildFilterExpression(colFilters, out filterParams);
      }
      else
      {
        // In inverted mode the equal conditions are wrapped in a single OR filter, so only
        // references whose type is in the list remain.
        foreach (string ignoreType in ignoredTargetTypes)
        {
          colFilters[index++] = new EqualColumnFilter(ImportedReferencesTable.ObjectTypeColumn, ignoreType);
        }
        retValue = ColumnFilterUtils.BuildFilterExpression(new ColumnFilter[]{new OrColumnFilter(colFilters)}, out filterParams);
      }
      addSqlParamsHere.AddRange(filterParams);

      return "and " + retValue;
    }
  }
}
