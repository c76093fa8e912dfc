/*
 * Stores connection definitions as XML text in one table, one row per connection id, and reads
 * them back by deserializing that text. Every public method opens its own database connection from
 * the injected provider and disposes it before returning, so no connection is shared between
 * calls. Save and delete raise VersionChanged after their connection is closed, so versioning
 * listeners hear of each write; the read methods raise nothing.
 */
using System.Data;
using System.Linq;
using Torritix.QuickConnect.QcProjects.Tables;
using Torritix.QuickConnect.QcProjects.ConfigurationVersioning;
using System;
using Torritix.QuickConnect.QcDbConnection;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;


namespace Torritix.QuickConnect.ConfigurationManagers
{

    public class ConnectionConfigManager : IConnectionConfigManager, IVersioningItem
    {
        /// <summary>
        /// Static and shared by all instances; used here only for its table name and column list
        /// when building queries and records.
        /// </summary>
        private static readonly ConnectionsTable connectionsTable = new ConnectionsTable();

        private readonly IQcDbConnectionProvider connectionProvider;

        public ConnectionConfigManager(IQcDbConnectionProvider connectionProvider)
        {
            this.connectionProvider = connectionProvider;
        }


        public void DeleteConnection(Guid id)
        {
            using (var dbConnection = connectionProvider.CreateDbConnection())
            {
                // VersionChanged below is raised whether or not a row matched, since the result of
                // DeleteFrom is not checked.
                dbConnection.DeleteFrom(connectionsTable.TableName, new EqualColumnFilter(ConnectionsTable.IdColumn, id));
            }
            RaiseVersionChanged();
        }

        /// <summary>
        /// ToArray runs the query and the XML parsing inside the using block, so every row is read
        /// before the connection is disposed.
        /// </summary>
        public Connection[] EnumerateConnections()
        {
            using (var dbConnection = connectionProvider.CreateDbConnection())
            {
                var connections = dbConnection
                    .Select(connectionsTable.TableName, ConnectionsTable.ConnectionConfigColumn)
                    .Select(CreateConnection)
                    .ToArray();
                return connections;
            }

        }

        /// <summary>
        /// The name filter is applied to the XML config column through ConnectionNameColumnFilter,
        /// not to a separate name column.
        /// </summary>
        public Connection[] GetConnectionsByNameFilter(string nameFilter)
        {
            using (var dbConnection = connectionProvider.CreateDbConnection())
            {
                var connections = dbConnection
                    .Select(connectionsTable.TableName, ConnectionsTable.ConnectionConfigColumn, new ConnectionNameColumnFilter(ConnectionsTable.ConnectionConfigColumn, nameFilter))
                    .Select(CreateConnection)
                    .ToArray();
                return connections;
            }
        }

        /// <summary>
        /// Only the first matching row is parsed; when no row has the id, the default value of
        /// Connection is returned.
        /// </summary>
        public Connection GetConnectionById(Guid id)
        {
            using (var dbConnection = connectionProvider.CreateDbConnection())
            {
                var connection = dbConnection
                    .Select(connectionsTable.TableName, ConnectionsTable.ConnectionConfigColumn,
                            new EqualColumnFilter(ConnectionsTable.IdColumn, id))
                    .Select(CreateConnection)
                    .FirstOrDefault();
                return connection;
            }
        }

        public void SaveConnection(Connection connection)
        {
            // The record is built from the table's full column list, but only the id and the XML
            // text are set.
            var record = new TableRecord(connectionsTable.Columns);
            record.SetColumnValue(ConnectionsTable.IdColumn, connection.Id);
            record.SetColumnValue(ConnectionsTable.ConnectionConfigColumn, connection.XmlRepresentation);
            using (var dbConnection = connectionProvider.CreateDbConnection())
            {
                // IdColumn is passed as the key of the update-or-insert, so rows are matched by
                // connection id.
                dbConnection.UpdateOrInsertTableRecord(connectionsTable.TableName, record, ConnectionsTable.IdColumn);
            }
            
            RaiseVersionChanged();
        }

        /// <summary>
        /// Row mapper shared by all three read methods: reads the XML text column by name and
        /// deserializes it into a Connection; a DBNull value in that column fails the string cast
        /// with an InvalidCastException.
        /// </summary>
        private static Connection CreateConnection(IDataRecord record)
        {
            var xmlString = (string)record[ConnectionsTable.ConnectionConfigColumn.Name];
            return XmlTools.CreateFromXmlString<Connection>(xmlString);
        }

        #region IVersioningItem Members

        public event Action VersionChanged;

        private void RaiseVersionChanged()
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot cause a null reference.
            Action handler = VersionChanged;
            if (handler != null) handler();
        }

        #endregion
    }
}
