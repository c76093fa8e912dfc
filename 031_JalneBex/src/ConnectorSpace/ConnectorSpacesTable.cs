/*
 * Defines the connectorSpaces registry table, which holds one row per connection id; the manager
 * locks it for every connector space operation.
 */
using System.Data;
using JalneBex.QcProjects.Tables;

namespace JalneBex.ConnectorSpace
{
    internal class ConnectorSpacesTable : StorageTable
    {
        public ConnectorSpacesTable() : base(@"connectorSpaces")
        {
            Columns.AddColumn(ConnectionIdColumn);
        }

        public static readonly TableColumn ConnectionIdColumn = new TableColumn(@"connectionId", @"uniqueidentifier primary key", SqlDbType.UniqueIdentifier);
    }
}
