/*
 * Turns caller-side filter descriptions into ColumnFilter objects and folds a set of them into one
 * SQL condition with its SqlParameter list. Property filters become XML-query filters on a
 * system-entry or request column, chosen by the property's source. An operation filter fans out to
 * one such filter per flagged side that has a column, and several sides are combined by
 * OrColumnFilter. Key columns with values become equality or is-null filters.
 * BuildFilterExpression ANDs the filters and gives each its own parameter suffix, so filters on
 * the same column get distinct parameter names.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using JalneBex.ServiceModel;

namespace JalneBex.QcProjects.Tables
{
	public static class ColumnFilterUtils
	{
		/// <summary>
		/// Requires a non-null column, since its Name is read directly; the operation overloads
		/// instead treat a null column as an absent side.
		/// </summary>
		public static IEnumerable<ColumnFilter> CreateSystemEntryColumnFilters(
			this IEnumerable<PropertyFilter> propertyFilters, TableColumn systemEntryColumn)
		{
			return CreateSystemEntryColumnFilters(propertyFilters, systemEntryColumn.Name);
		}

		public static IEnumerable<ColumnFilter> CreateSystemEntryColumnFilters(
			this IEnumerable<PropertyFilter> propertyFilters, string systemEntryColumnName)
		{
			// Select is deferred: filters are built, and a NotSupportedException for an unknown
			// property source is thrown, only when the result is enumerated, and again on every
			// enumeration.
			return propertyFilters.Select(filter => CreateSystemEntryColumnFilter(filter, systemEntryColumnName));
		}

		public static IEnumerable<ColumnFilter> CreateOperationColumnFilters(
			this IEnumerable<OperationPropertyFilter> propertyFilters,
			TableColumn srcObjColumn, TableColumn dstObjColumn, TableColumn requestColumn)
		{
			// A null column becomes a null name, which CreateAndColumnFilters reads as "skip this
			// side".
			string srcObjColumnName = srcObjColumn != null ? srcObjColumn.Name : null;
			string dstObjColumnName = dstObjColumn != null ? dstObjColumn.Name : null;
			string requestColumnName = requestColumn != null ? requestColumn.Name : null;
			return CreateOperationColumnFilters(propertyFilters, srcObjColumnName, dstObjColumnName,
				requestColumnName);
		}

		public static IEnumerable<ColumnFilter> CreateOperationColumnFilters(
			this IEnumerable<OperationPropertyFilter> propertyFilters,
			string srcObjColumnName, string dstObjColumnName, string requestColumnName)
		{
			return propertyFilters.Select(
				filter => CreateOperationColumnFilter(filter, srcObjColumnName, dstObjColumnName,
					requestColumnName));
		}

		public static ColumnFilter[] CreateColumnFilters(
			this ColumnWithValueCollection columnsWithValues, TableColumn[] whereColumns)
		{
			ColumnFilter[] columnFilters = new ColumnFilter[whereColumns.Length];
			for (int i = 0; i < whereColumns.Length; i++)
			{
				TableColumn tableColumn = whereColumns[i];
				var columnWithValue = columnsWithValues[tableColumn];
				// A null value becomes "is null" because an SQL "= NULL" comparison is never true;
				// any other value becomes an equality bound as a parameter.
				if (columnWithValue.Value == null)
				{
					columnFilters[i] = new IsNullColumnFilter(tableColumn);
				}
				else
				{
					columnFilters[i] = new EqualColumnFilter(tableColumn, columnWithValue.Value);
				}
			}

			return columnFilters;
		}

		/// <summary>
		/// Returns null with an empty parameter array when there are no filters, so callers must
		/// omit the WHERE clause rather than append the result.
		/// </summary>
		public static string BuildFilterExpression(this ColumnFilter[] columnFilters,
		                                           out SqlParameter[] sqlParams)
		{
			if (columnFilters.Length == 0)
			{
				sqlParams = Common.EmptyArray<SqlParameter>.Instance;
				return null;
			}

			var sqlParamsList = new List<SqlParameter>(columnFilters.Length);
			string filterExpression = null;
			if (columnFilters.Length == 1)
			{
				filterExpression = columnFilters[0].BuildFilterExpression("_0", sqlParamsList);
			}
			else
			{
				// filterIdx is advanced inside the lambda, so numbering relies on ToArray
				// enumerating once and in order. Example: filters A, B, C get "_0", "_1", "_2",
				// giving "A and B and C" with parameters appended in that order.
				int filterIdx = 0;
				filterExpression = string.Join(" and ", columnFilters.Select(
					c => c.BuildFilterExpression("_" + (filterIdx++).ToString(), sqlParamsList))
				                              .ToArray());
			}

			sqlParams = sqlParamsList.ToArray();
			return filterExpression;
		}

		/// <summary>
		/// A property filter for which no side applies maps to AlwaysFalseColumnFilter.Instance
		/// instead of being dropped; one side is used directly; several are ORed. Example:
		/// SourceObject and TargetObject flags with both column names set give two system-entry
		/// filters wrapped in OrColumnFilter.
		/// </summary>
		private static ColumnFilter CreateOperationColumnFilter(
			this OperationPropertyFilter propertyFilter,
			string srcObjColumnName, string dstObjColumnName, string requestColumnName)
		{
			var andColumnFilters =
				propertyFilter.CreateAndColumnFilters(srcObjColumnName, dstObjColumnName,
					requestColumnName)
				              .ToArray();
			switch (andColumnFilters.Length)
			{
				case 0:
					return AlwaysFalseColumnFilter.Instance;
				case 1:
					return andColumnFilters[0];
				default:
					return new OrColumnFilter(andColumnFilters);
			}
		}

		/// <summary>
		/// Lazy iterator checking sides in the fixed order source, target, request; a side
		/// contributes only when its flag is set and its column name is non-null. This order fixes
		/// the sub-suffixes OrColumnFilter assigns.
		/// </summary>
		private static IEnumerable<ColumnFilter> CreateAndColumnFilters(
			this OperationPropertyFilter propertyFilter,
			string srcObjColumnName, string dstObjColumnName, string requestColumnName)
		{
			if (srcObjColumnName != null &&
			    (propertyFilter.FilteredSide & OperationSide.SourceObject) != 0)
			{
				yield return CreateSystemEntryColumnFilter(propertyFilter.Filter, srcObjColumnName);
			}

			if (dstObjColumnName != null && (propertyFilter.FilteredSide & OperationSide.TargetObject) != 0)
			{
				yield return CreateSystemEntryColumnFilter(propertyFilter.Filter, dstObjColumnName);
			}

			if (requestColumnName != null && (propertyFilter.FilteredSide & OperationSide.Request) != 0)
			{
				yield return CreateRequestColumnFilter(propertyFilter.Filter, requestColumnName);
			}
		}

		private static ColumnFilter CreateSystemEntryColumnFilter(
			this PropertyFilter propertyFilter, string systemEntryColumnName)
		{
			switch (propertyFilter.PropertyDescriptor.PropertySource)
			{
				case QcPropertySource.Attribute:
					return new SystemEntryAttributeColumnFilter(systemEntryColumnName,
						propertyFilter.PropertyDescriptor.PropertyName, propertyFilter.FilterValue);
				case QcPropertySource.Property:
					return new SystemEntryPropertyColumnFilter(systemEntryColumnName,
						propertyFilter.PropertyDescriptor.PropertyName, propertyFilter.FilterValue);
				default:
					throw new NotSupportedException("Not supported property source.");
			}
		}

		private static ColumnFilter CreateRequestColumnFilter(this PropertyFilter propertyFilter,
		                                                      string requestColumnName)
		{
			switch (propertyFilter.PropertyDescriptor.PropertySource)
			{
				case QcPropertySource.Attribute:
					return new RequestAttributeColumnFilter(requestColumnName,
						propertyFilter.PropertyDescriptor.PropertyName, propertyFilter.FilterValue);
				case QcPropertySource.Property:
					return new RequestPropertyColumnFilter(requestColumnName,
						propertyFilter.PropertyDescriptor.PropertyName, propertyFilter.FilterValue);
				default:
					throw new NotSupportedException("Not supported property source.");
			}
		}
	}
}
