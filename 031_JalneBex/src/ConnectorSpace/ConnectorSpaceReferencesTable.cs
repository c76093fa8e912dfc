/*
 * Defines the schema of a per-connection references table. Each row links a root object, given by
 * id and type, and a reference attribute name to a referenced object's id, type and xml system
 * entry. Its name and foreign key are built from the ConnectorSpaceTable passed in, so it is tied
 * to that one connection's table.
 */
using System.Data;
using JalneBex.QcProjects.Tables;

namespace JalneBex.ConnectorSpace
{
    internal class ConnectorSpaceReferencesTable : StorageTable
    {
        /// <summary>
        /// The name is the main table's name with "_references" appended, for example
        /// connectorSpace_ followed by 32 hex digits and then _references.
        /// </summary>
        public ConnectorSpaceReferencesTable(ConnectorSpaceTable mainTable)
            : base(mainTable.TableName + "_references")
        {
            Columns.AddColumn(RootObjectIdColumn);
            Columns.AddColumn(RootObjectTypeColumn);
            Columns.AddColumn(ReferenceAttributeNameColumn);
            Columns.AddColumn(ObjectIdColumn);
            Columns.AddColumn(ObjectTypeColumn);
            Columns.AddColumn(SystemEntryColumn);

            // mainIdx covers root id, root type and attribute name in that order. It is not
            // declared unique, so one attribute of one root object can hold many reference rows.
            var mainIndexCols = new TableColumnCollection();
            mainIndexCols.Add(RootObjectIdColumn);
            mainIndexCols.Add(RootObjectTypeColumn);
            mainIndexCols.Add(ReferenceAttributeNameColumn);
            Indexes.Add(new TableIndex("mainIdx", mainIndexCols));

            // The two local columns pair in order with the main table's objectId and objectType,
            // which form its composite primary key. With the cascade-delete action, removing a
            // main row also removes the references rooted at it.
            var fkTableCols = new TableColumnCollection();
            fkTableCols.Add(RootObjectIdColumn);
            fkTableCols.Add(RootObjectTypeColumn);
            var fkMainTableCols = new TableColumnCollection();
            fkMainTableCols.Add(ConnectorSpaceTable.ObjectIdColumn);
            fkMainTableCols.Add(ConnectorSpaceTable.ObjectTypeColumn);
            ForeignKeys.Add(new TableForeignKey(fkTableCols, mainTable.TableName, fkMainTableCols, OnDeleteActions.CascadeDelete));
        }

        public static readonly TableColumn RootObjectIdColumn = new TableColumn(@"rootObjectId", @"uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        public static readonly TableColumn RootObjectTypeColumn = new TableColumn(@"rootObjectType", @"nvarchar(256) not null", SqlDbType.NVarChar);
        public static readonly TableColumn ReferenceAttributeNameColumn = new TableColumn(@"attrName", @"nvarchar(256) not null", SqlDbType.NVarChar);
        public static readonly TableColumn ObjectIdColumn = new TableColumn(@"objectId", @"uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        public static readonly TableColumn ObjectTypeColumn = new TableColumn(@"objectType", @"nvarchar(256) not null", SqlDbType.NVarChar);
        public static readonly TableColumn SystemEntryColumn = new TableColumn(@"systemEntry", @"xml not null", SqlDbType.Xml);
    }
}
