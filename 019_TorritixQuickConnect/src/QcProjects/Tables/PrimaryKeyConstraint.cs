/*
 * Named primary key over one or more table columns; both values are set only by the constructors.
 */
namespace Torritix.QuickConnect.QcProjects.Tables
{
    public class PrimaryKeyConstraint
    {
        public string Name
        {
            get; private set;
        }

        public TableColumnCollection Columns
        {
            get; private set;
        }

        public PrimaryKeyConstraint(string name, TableColumnCollection columns)
        {
            this.Name = name;
            this.Columns = columns;
        }

        /// <summary>
        /// The single-column form wraps the column in a one-element TableColumnCollection and
        /// delegates to the main constructor.
        /// </summary>
        public PrimaryKeyConstraint(string name, TableColumn column)
            : this(name, new TableColumnCollection(new[] { column }))
        { }
    }
}
