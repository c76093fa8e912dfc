/*
 * Describes a foreign key: the referencing columns, the referenced table and its columns, and the
 * ON DELETE action. The first constructor takes column collections for multi-column keys. The
 * second wraps a single column on each side into one-element collections. The delete action is
 * kept private and is exposed only as the SQL keyword text that OnDeleteActionString returns.
 */
namespace JalneBex.QcProjects.Tables
{
    public class TableForeignKey
    {
        public TableColumnCollection FKColumns { get; private set; }
        public string PKTableName { get; private set; }
        public TableColumnCollection PKColumns { get; private set; }
        private readonly OnDeleteActions onDeleteAction;

        public string OnDeleteActionString
        {
            get
            {
                switch (onDeleteAction)
                {
                    case OnDeleteActions.CascadeDelete:
                        return @"CASCADE";

                    case OnDeleteActions.SetNull:
                        return @"SET NULL";

                    case OnDeleteActions.SetDefault:
                        return @"SET DEFAULT";

                    case OnDeleteActions.NoAction:
                    // Any enum value not listed above maps to NO ACTION instead of throwing.
                    default:
                        return @"NO ACTION";
                }
            }
        }

        public TableForeignKey(TableColumnCollection foreignKeyColumns, string primaryKeyTableName, TableColumnCollection primaryKeyColumns, OnDeleteActions onDeleteAction)
        {
            this.FKColumns = foreignKeyColumns;
            this.PKTableName = primaryKeyTableName;
            this.PKColumns = primaryKeyColumns;
            this.onDeleteAction = onDeleteAction;
        }

        public TableForeignKey(TableColumn foreignKeyColumn, string primaryKeyTableName, TableColumn primaryKeyColumn, OnDeleteActions onDeleteAction)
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
