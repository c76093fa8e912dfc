/*
 * Named index over a collection of table columns, fixed at construction.
 */
namespace Torritix.QuickConnect.QcProjects.Tables
{
    public class TableIndex
    {
        public string Name
        {
            get;
            private set;
        }

        public TableColumnCollection Columns
        {
            get;
            private set;
        }

        public TableIndex(string name, TableColumnCollection columns)
        {
            this.Name = name;
            this.Columns = columns;
        }

        /// <summary>
        /// The single-column form creates a new collection and adds the one column, so Columns is
        /// never null here.
        /// </summary>
        public TableIndex(string name, TableColumn column)
        {
            this.Name = name;
            this.Columns = new TableColumnCollection();
            this.Columns.Add(column);
        }
    }
}
