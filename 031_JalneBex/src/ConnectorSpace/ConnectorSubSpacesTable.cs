/*
 * Defines the connectorSubSpaces table, which holds one nullable xml import context per connection
 * and object type. The manager writes it by upsert keyed on those two columns.
 */
using System.Data;
using System.Data.SqlTypes;
using JalneBex.QcProjects.Tables;

namespace JalneBex.ConnectorSpace
{
    internal class ConnectorSubSpacesTable : StorageTable
    {
        public ConnectorSubSpacesTable(ConnectorSpacesTable mainTable) : base("connectorSubSpaces")
        {
            Columns.AddColumn(ConnectionIdColumn);
            Columns.AddColumn(ObjectTypeColumn);
            Columns.AddColumn(ContextColumn);
            // With the cascade-delete action, removing a connection's registry row also removes
            // its sub space contexts.
            ForeignKeys.Add(new TableForeignKey(ConnectionIdColumn, mainTable.TableName, ConnectorSpacesTable.ConnectionIdColumn, OnDeleteActions.CascadeDelete));
        }

        public static readonly TableColumn ConnectionIdColumn = new TableColumn("connectionId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        public static readonly TableColumn ObjectTypeColumn = new TableColumn("objectType", "nvarchar(256) not null", SqlDbType.NVarChar);
        public static readonly TableColumn ContextColumn = new TableColumn("context", "xml", SqlDbType.Xml);
    }
}
