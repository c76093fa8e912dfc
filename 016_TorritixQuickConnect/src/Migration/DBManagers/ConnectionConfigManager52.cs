/*
 * Stores and loads Connection52 objects as XML strings in the connections table, one row per
 * connection keyed by its Guid id. Every public method opens its own database connection from the
 * injected provider and disposes it before returning, so no connection state is shared between
 * calls. Rows become objects through CreateConnection, which deserializes the config column, and
 * SaveConnection writes the object's XML representation back. Each lookup materializes its results
 * with ToArray or FirstOrDefault inside the using block, so every row is read and deserialized
 * before the connection is disposed.
 */
using System;
using System.Data;
using System.Linq;
using Torritix.QuickConnect.ConfigurationManagers;
using Torritix.QuickConnect.QcDbConnection;
using Torritix.QuickConnect.QcProjects.Tables;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.Migration.DBManagers
{
	internal class ConnectionConfigManager52
	{
		/// <summary>
		/// One table descriptor is shared by all instances; the code here reads only its table name
		/// and its columns.
		/// </summary>
		private static readonly ConnectionsTable connectionsTable = new ConnectionsTable();
		private readonly IQcDbConnectionProvider connectionProvider;

		public ConnectionConfigManager52(IQcDbConnectionProvider connectionProvider)
		{
			this.connectionProvider = connectionProvider;
		}

		public void DeleteConnection(Guid id)
		{
			using (IQcDbConnection conn = this.connectionProvider.CreateDbConnection())
			{
				conn.DeleteFrom(connectionsTable.TableName,
				                new EqualColumnFilter(ConnectionsTable.IdColumn, id));
			}
		}

		public Connection52[] EnumerateConnections()
		{
			using (IQcDbConnection conn = this.connectionProvider.CreateDbConnection())
			{
				// LINQ Select is lazy, so ToArray is what forces every row to be read and parsed
				// while conn is still open.
				return conn.Select(connectionsTable.TableName, ConnectionsTable.ConnectionConfigColumn)
					.Select(CreateConnection).ToArray();
			}
		}

		public Connection52[] GetConnectionsByNameFilter(string nameFilter)
		{
			using (IQcDbConnection conn = this.connectionProvider.CreateDbConnection())
			{
				// The name filter is applied to the config column, which holds the XML text, not
				// to a separate name column.
				return conn.Select(connectionsTable.TableName, ConnectionsTable.ConnectionConfigColumn,
				                   new ConnectionNameColumnFilter(
				                   	ConnectionsTable.ConnectionConfigColumn, nameFilter))
					.Select(CreateConnection).ToArray();
			}
		}

		public Connection52 GetConnectionById(Guid id)
		{
			using (IQcDbConnection conn = this.connectionProvider.CreateDbConnection())
			{
				// FirstOrDefault returns null when no row has this id, so callers must handle a
				// missing connection.
				return conn.Select(connectionsTable.TableName, ConnectionsTable.ConnectionConfigColumn,
				                   new EqualColumnFilter(ConnectionsTable.IdColumn, id))
					.Select(CreateConnection).FirstOrDefault();
			}
		}

		public void SaveConnection(Connection52 connection)
		{
			// The record is built over all of the table's columns, but only the id and config
			// values are set.
			TableRecord rec = new TableRecord(connectionsTable.Columns);
			rec.SetColumnValue(ConnectionsTable.IdColumn, connection.Id);
			rec.SetColumnValue(ConnectionsTable.ConnectionConfigColumn, connection.XmlRepresentation);
			using (IQcDbConnection conn = this.connectionProvider.CreateDbConnection())
			{
				// The id column is passed as the key, so a row with the same id is updated and
				// otherwise a new row is inserted.
				conn.UpdateOrInsertTableRecord(connectionsTable.TableName, rec, ConnectionsTable.IdColumn);
			}
		}

		private static Connection52 CreateConnection(IDataRecord record)
		{
			// The value is cast directly to string, so a database NULL in this column makes the
			// cast throw InvalidCastException.
			string connStr = (string)record[ConnectionsTable.ConnectionConfigColumn.Name];
			return XmlTools.CreateFromXmlString<Connection52>(connStr);
		}
	}
}
