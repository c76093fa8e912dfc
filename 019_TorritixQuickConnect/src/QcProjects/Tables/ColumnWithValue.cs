/*
 * Holds one table column together with a changeable value, and builds a SqlParameter from the
 * pair, named by the column's ValueString and typed by its DbType.
 */
using System.Data.SqlClient;

namespace Torritix.QuickConnect.QcProjects.Tables
{
	public class ColumnWithValue
	{
		private readonly TableColumn column;
		private object columnValue;

		public ColumnWithValue(TableColumn column) : this(column, null)
		{

		}

		/// <summary>
		/// Copies the column and the value reference into a new, separately settable pair.
		/// </summary>
		public ColumnWithValue(ColumnWithValue column) : this(column.Column, column.Value)
		{

		}

		public ColumnWithValue(TableColumn column, object value)
		{
			this.column = column;

			this.columnValue = value;
		}

		public TableColumn Column
		{
			get { return column; }
		}

		public object Value
		{
			get { return columnValue; }
			set { columnValue = value; }
		}

		public SqlParameter CreateSqlParameter()
		{
			// A null value becomes DBNull.Value, so the command sends SQL NULL instead of leaving
			// the parameter unset.
			return new SqlParameter(column.ValueString, column.DbType)
			{
				Value = columnValue == null ? System.DBNull.Value : columnValue
			};
		}
	}
}
