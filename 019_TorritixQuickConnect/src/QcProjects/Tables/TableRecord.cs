/*
 * Holds one row's values for a fixed set of table columns given at construction; reads and writes
 * go through that column collection.
 */
namespace Torritix.QuickConnect.QcProjects.Tables
{
    using System;
    using System.Collections.Generic;

    public class TableRecord
    {
        private readonly ColumnWithValueCollection columns;

        public TableRecord(IEnumerable<TableColumn> columns)
        {
            this.columns = new ColumnWithValueCollection(columns);
        }

        public void SetColumnValue(TableColumn column, object value)
        {
            ColumnWithValue columnWithValue;
            // Only columns supplied to the constructor can be set; any other column throws
            // ArgumentOutOfRangeException instead of being added.
            if (columns.TryGetValue(column, out columnWithValue))
            {
                columnWithValue.Value = value;
            }
            else
            {
                throw new ArgumentOutOfRangeException("column");
            }
        }

        public object GetColumnValue(TableColumn column)
        {
            ColumnWithValue columnWithValue;
            if (columns.TryGetValue(column, out columnWithValue))
            {
                return columnWithValue.Value;
            }
            else
            {
                throw new ArgumentOutOfRangeException("column");
            }
        }

        /// <summary>
        /// Exposes the live collection, so changes made through it show up in later GetColumnValue
        /// calls.
        /// </summary>
        public ColumnWithValueCollection ColumnsWithValues
        { 
            get 
            { 
                return columns; 
            } 
        }
    }
}
