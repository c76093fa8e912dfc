/*
 * Base for filters that compare one column with a single value using one of six SQL comparison
 * operators, binding the value as an SqlParameter typed with the column's DbType. Subclasses only
 * pick the operator.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace JalneBex.QcProjects.Tables
{
	public abstract class ColumnValueFilter : ColumnFilter
	{
		protected enum FilterOperator
		{
			Equal,
			NotEqual,
			Greater,
			GreaterOrEqual,
			Less,
			LessOrEqual,
		}

		private readonly TableColumn column;
		private readonly object columnValue;
		private readonly FilterOperator filterOperator;

		protected ColumnValueFilter(TableColumn column, object value, FilterOperator filterOperator)
		{
			this.column = column;
			this.columnValue = value;
			this.filterOperator = filterOperator;
		}

		public TableColumn Column
		{
			get { return column; }
		}

		public object Value
		{
			get { return columnValue; }
		}

		/// <summary>
		/// Builds the parameter name from the column's ValueString plus the suffix and appends the
		/// parameter to the caller's list. Example: an Equal filter with suffix "_1" returns
		/// NameString + "=" + ValueString + "_1".
		/// </summary>
		public override string BuildFilterExpression(
			string sqlParamOffsetString, IList<SqlParameter> addSqlParamsHere)
		{
			string sqlParamName = column.ValueString + sqlParamOffsetString;
			var sqlParam = new SqlParameter(sqlParamName, column.DbType);
			sqlParam.Value = columnValue;
			addSqlParamsHere.Add(sqlParam);
			return column.NameString + GetFilterOperatorString(filterOperator) + sqlParamName;
		}

		private static string GetFilterOperatorString(FilterOperator filterOperator)
		{
			switch (filterOperator)
			{
				case FilterOperator.Equal:
					return "=";
				case FilterOperator.NotEqual:
					return "<>";
				case FilterOperator.Greater:
					return ">";
				case FilterOperator.GreaterOrEqual:
					return ">=";
				case FilterOperator.Less:
					return "<";
				case FilterOperator.LessOrEqual:
					return "<=";
				default:
					// Reached only for a value cast outside the declared operators.
					throw new InvalidOperationException();
			}
		}
	}
}
