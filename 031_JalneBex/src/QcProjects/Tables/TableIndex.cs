namespace JalneBex.QcProjects.Tables
{
    /// <summary>
    /// Represents a table index (name and columns).
    /// </summary>
    public class TableIndex
    {
        /// <summary>
        /// Name of the index.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Columns of the index.
        /// </summary>
        public TableColumnCollection Columns { get; private set; }

        /// <summary>
        /// Initializes the class with specified name and columns.
        /// </summary>
        /// <param name="name">The name of the index.</param>
        /// <param name="columns">Columns of the index.</param>
        public TableIndex(string name, TableColumnCollection columns)
        {
            // Name and columns are stored as passed, with no checks here, so a null name or null
            // collection is kept as is.
            Name = name;
            Columns = columns;
        }

        /// <summary>
        /// Initializes the class with specified name and <see cref="TableColumn"/> instance.
        /// </summary>
        /// <param name="name">The name of the index.</param>
        /// <param name="column">The column of the index.</param>
        public TableIndex(string name, TableColumn column)
        {
            Name = name;
            // Each single-column index gets its own new collection, so it starts out holding just
            // the one column passed in.
            Columns = new TableColumnCollection();
            Columns.Add(column);
        }
    }
}
