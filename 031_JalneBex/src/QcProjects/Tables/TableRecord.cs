/*
 * Holds one row as column and value pairs over the column set given at construction. Values can be
 * read and replaced, but no column can be added, and a column outside the set throws
 * ArgumentOutOfRangeException.
 */
using System;
using System.Collections.Generic;

namespace JalneBex.QcProjects.Tables
{
    public class TableRecord
    {
        private readonly ColumnWithValueCollection columns;

        public TableRecord(IEnumerable<TableColumn> columns)
        {
            this.columns = new ColumnWithValueCollection(columns);
        }

        public void SetColumnValue(TableColumn column, object value)
        {
            ColumnWithValue cc;
            if (columns.TryGetValue(column, out cc))
            {
                cc.Value = value;
            }
            else
            {
                throw new ArgumentOutOfRangeException("column");
            }
        }

        public object GetColumnValue(TableColumn column)
        {
            ColumnWithValue cc;
            if (columns.TryGetValue(column, out cc))
            {
                return cc.Value;
            }
            else
            {
                throw new ArgumentOutOfRangeException("column");
            }
        }

        public ColumnWithValueCollection ColumnsWithValues
        {
            get
            {
                // Returns the record's own collection, not a copy, so changes made through it
                // alter this record.
                return columns;
            }
        }
    }
}
