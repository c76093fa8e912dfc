/*
 * Stores connection definitions as XML strings in one table keyed by id, and raises VersionChanged
 * after each write. Every public method opens its own database connection through the injected
 * provider, runs one query or write, and disposes the connection before returning. Reads fetch
 * only the XML column and turn each row back into a Connection through CreateConnection. Saves and
 * deletes notify subscribers only after the database work has finished and the connection has been
 * closed.
 */
using System;
using System.Data;
using System.Linq;
using JalneBex.Common;
using JalneBex.Common.Configuration;
using JalneBex.QcDbConnection;
using JalneBex.QcProjects.ConfigurationVersioning;
using JalneBex.QcProjects.Tables;

namespace JalneBex.ConfigurationManagers
{
	internal class ConnectionConfigManager : IConnectionConfigManager, IVersioningItem
	{
		private readonly IQcDbConnectionProvider connectionProvider;
		/// <summary>
		/// Static, so all instances share one table description that supplies the table name and
		/// the column set.
		/// </summary>
		private static readonly ConnectionsTable connectionsTable = new ConnectionsTable();

		public ConnectionConfigManager(IQcDbConnectionProvider connectionProvider)
		{
			this.connectionProvider = connectionProvider;
		}

		public void DeleteConnection(Guid id)
		{
			using (IQcDbConnection connection = connectionProvider.CreateDbConnection())
				connection.DeleteFrom(connectionsTable.TableName, new EqualColumnFilter(ConnectionsTable.IdColumn, id));
            // Raised even when no row matched the id, because the result of the delete is not
            // inspected.
            RaiseVersionChanged();
		}

		public Connection[] EnumerateConnections()
        {
            using (IQcDbConnection connection = connectionProvider.CreateDbConnection())
            {
                // LINQ Select is deferred, so ToArray makes every row be read and deserialized
                // before the using block disposes the connection.
                Connection[] arr = connection
                .Select(connectionsTable.TableName, ConnectionsTable.ConnectionConfigColumn)
                .Select(CreateConnection)
                .ToArray();
                return arr;
            }
		}

		public Connection[] GetConnectionsByNameFilter(string nameFilter)
        {
            using (IQcDbConnection connection = connectionProvider.CreateDbConnection())
            {
                // The name filter is applied to the XML config column, not to the id column, and
                // its matching rules come from ConnectionNameColumnFilter.
                Connection[] arr = connection.Select(connectionsTable.TableName, ConnectionsTable.ConnectionConfigColumn, 
                    new ConnectionNameColumnFilter(ConnectionsTable.ConnectionConfigColumn, nameFilter))
                .Select(CreateConnection)
                .ToArray();
                return arr;
            }
		}

		public Connection GetConnectionById(Guid id)
        {
            using (IQcDbConnection connection = connectionProvider.CreateDbConnection())
            {
                Connection conn = connection
                .Select(connectionsTable.TableName, ConnectionsTable.ConnectionConfigColumn, new EqualColumnFilter(ConnectionsTable.IdColumn, id))
                .Select(CreateConnection)
                .FirstOrDefault();
                return conn;
            }
		}

		public void SaveConnection(Connection connection)
		{
			TableRecord record = new TableRecord(connectionsTable.Columns);
			record.SetColumnValue(ConnectionsTable.IdColumn, connection.Id);
			record.SetColumnValue(ConnectionsTable.ConnectionConfigColumn, connection.XmlRepresentation);
			using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
				dbConnection.UpdateOrInsertTableRecord(connectionsTable.TableName, record, ConnectionsTable.IdColumn);
            RaiseVersionChanged();
        }

		private static Connection CreateConnection(IDataRecord record)
		{
			// Expects the column to hold a string, because the cast fails for any other value.
			string xmlString = (string)record[ConnectionsTable.ConnectionConfigColumn.Name];
			return XmlTools.CreateFromXmlString<Connection>(xmlString);
		}

        #region IVersioningItem Members

        public event Action VersionChanged;

        private void RaiseVersionChanged()
        {
            // Copying the delegate first means that a handler removed between the null check and
            // the call cannot leave a null to invoke.
            Action action = VersionChanged;
            if (action != null) action();
        }

        #endregion
    }
}
