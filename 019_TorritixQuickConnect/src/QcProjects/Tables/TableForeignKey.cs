/*
 * Describes a foreign key: the referencing columns, the referenced table's name and columns, and a
 * delete action rendered as SQL keywords.
 */
namespace Torritix.QuickConnect.QcProjects.Tables
{
    public class TableForeignKey
    {
        public TableColumnCollection FKColumns
        {
            get; private set;
        }

        public string PKTableName
        {
            get; private set;
        }

        public TableColumnCollection PKColumns
        {
            get; private set;
        }

        private readonly OnDeleteActions onDeleteAction;

        /// <summary>
        /// Maps the stored action to its keyword; NoAction and any value outside the listed cases
        /// both give NO ACTION, so an unexpected enum value does not throw.
        /// </summary>
        public string OnDeleteActionString
        {
            get
            {
                switch (this.onDeleteAction)
                {
                    case OnDeleteActions.CascadeDelete:
                        return "CASCADE";
                    case OnDeleteActions.SetNull:
                        return "SET NULL";
                    case OnDeleteActions.SetDefault:
                        return "SET DEFAULT";
                    case OnDeleteActions.NoAction:
                    default:
                        return "NO ACTION";
                }
            }
        }

        /// <summary>
        /// Both collections are stored as given; nothing checks that the foreign key and primary
        /// key column counts match.
        /// </summary>
        public TableForeignKey(TableColumnCollection foreignKeyColumns, string primaryKeyTableName,
            TableColumnCollection primaryKeyColumns, OnDeleteActions onDeleteAction)
        {
            this.FKColumns = foreignKeyColumns;
            this.PKTableName = primaryKeyTableName;
            this.PKColumns = primaryKeyColumns;
            this.onDeleteAction = onDeleteAction;
        }

        /// <summary>
        /// The single-column form builds two fresh one-element collections instead of delegating to
        /// the other constructor.
        /// </summary>
        public TableForeignKey(TableColumn foreignKeyColumn, string primaryKeyTableName,
            TableColumn primaryKeyColumn, OnDeleteActions onDeleteAction)
        {
            this.FKColumns = new TableColumnCollection();
            this.FKColumns.Add(foreignKeyColumn);
            this.PKTableName = primaryKeyTableName;
            this.PKColumns = new TableColumnCollection();
            this.PKColumns.Add(primaryKeyColumn);
            this.onDeleteAction = onDeleteAction;
        }
    }
}
