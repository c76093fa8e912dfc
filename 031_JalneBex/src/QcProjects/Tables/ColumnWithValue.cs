/*
 * Pairs a table column with a settable value and turns the pair into a SQL parameter named by the
 * column's ValueString and typed by its DbType.
 */
using System;
using System.Data.SqlClient;

namespace JalneBex.QcProjects.Tables
{
    
    public class ColumnWithValue
    {
        private readonly TableColumn column;
        private object columnValue;

        /// <summary>
        /// Starts with a null value, which the parameter sends as SQL NULL.
        /// </summary>
        public ColumnWithValue(TableColumn column) : this(column, null)
        {
            
        }
        public ColumnWithValue(ColumnWithValue column) : this(column.Column, column.Value)
        {
            
        }

        public ColumnWithValue(TableColumn column, Object value)
        {
            this.column = column;
            columnValue = value;
        }

        public TableColumn Column => column;

        public Object Value
        {
            get => columnValue;
            set => columnValue = value;
        }

        public SqlParameter CreateSqlParameter()
        {
            // Null becomes DBNull.Value, because ADO.NET treats a null Value as an unsupplied
            // parameter.
            return new SqlParameter(column.ValueString, column.DbType) { Value = columnValue ?? DBNull.Value };
        }
    }
}
