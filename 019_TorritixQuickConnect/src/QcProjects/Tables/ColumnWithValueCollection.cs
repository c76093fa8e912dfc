/*
 * Keyed collection of ColumnWithValue entries looked up by their TableColumn, which is how
 * CreateColumnFilters finds each where-column's value.
 */
using System.Collections.Generic;
using System.Linq;

using Torritix.QuickConnect.Common.Collections;

namespace Torritix.QuickConnect.QcProjects.Tables
{
    public class ColumnWithValueCollection : SimpleKeyedCollection<TableColumn, ColumnWithValue>
    {
        #region Constructors

        public ColumnWithValueCollection() : base(c => c.Column) { }
        public ColumnWithValueCollection(IEnumerable<TableColumn> columns) : this()
        {
            // One entry per column is created with no value set.
            AddRange(columns.Select(c => new ColumnWithValue(c)));
        }

        #endregion
    }
}
