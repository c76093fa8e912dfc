/*
 * Keeps TableColumn objects keyed by Name, compared ordinal and case-insensitive, so "Id" and "id"
 * are the same key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Torritix.QuickConnect.Common.Collections;

namespace Torritix.QuickConnect.QcProjects.Tables
{
    public class TableColumnCollection : SimpleKeyedCollection<string, TableColumn>
    {
        public TableColumnCollection()
            : base(c => c.Name, StringComparer.OrdinalIgnoreCase)
        {
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the name key selector and comparer are
        /// set before AddRange inserts the columns.
        /// </summary>
        public TableColumnCollection(IEnumerable<TableColumn> columns)
            : this()
        {
            this.AddRange(columns);
        }

        /// <summary>
        /// All AddColumn overloads end in Add. Columns built from parts default to AutoGenerate
        /// false.
        /// </summary>
        public void AddColumn(string name, string type, SqlDbType dbType) 
        {
            AddColumn(name, type, dbType, false);
        }

        public void AddColumn(string name, string type, SqlDbType dbType, bool autoGenerate)
        {
            this.AddColumn(new TableColumn(name, type, dbType, autoGenerate));
        }

        public void AddColumn(TableColumn column) 
        {
            this.Add(column);
        }
    }
}
