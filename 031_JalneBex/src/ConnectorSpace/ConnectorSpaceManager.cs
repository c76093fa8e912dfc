using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using JalneBex.Common;
using JalneBex.QcDbConnection;
using JalneBex.QcProjects.Tables;

namespace JalneBex.ConnectorSpace
{
    /// <summary>
    /// Represents a map connection id --> connector space tables, provides methods to manage this map (create/get/delete) 
    /// For every connection, there is a set of tables:
    /// 1. connector space table contains properties (columns) loaded from import cube
    /// 2. references table contains reference values
    /// </summary>
    public class ConnectorSpaceManager : IConnectorSpaceManager
    {
        private readonly IQcDbConnectionProvider connectionProvider;

        /// <summary>
        /// Both table definitions are shared by every manager instance; the sub-spaces table is
        /// built from the spaces table so its foreign key names the same table.
        /// </summary>
        private static readonly ConnectorSpacesTable connectorSpacesTable;
        private static readonly ConnectorSubSpacesTable subSpacesTable;

        static ConnectorSpaceManager()
        {
            connectorSpacesTable = new ConnectorSpacesTable();
            subSpacesTable = new ConnectorSubSpacesTable(connectorSpacesTable);
        }

        public ConnectorSpaceManager(IQcDbConnectionProvider connectionProvider)
        {
            this.connectionProvider = connectionProvider;
        }

        /// <summary>
        /// Finds and returns a connector space instance if exists. 
        /// </summary>
        /// <param name="connectionId">Identifier for connector space to return</param>
        /// <param name="createIfNotExists">Specified if a new instance of the connector space should be created if there is not connector space with such id</param>
        /// <returns>Returns connector space with given id or null if such connector space don't exist. Returns a newly created connector space if there is not any and createIfNotExists is true</returns>
        public IConnectorSpace GetConnectorSpace(Guid connectionId, bool createIfNotExists)
        {
            using (var dbConnection = connectionProvider.CreateDbConnection())
            {
                // Creating needs an exclusive lock so two callers cannot both find no row and both
                // create tables and insert the same primary key; a plain lookup only needs a
                // shared lock.
                using (dbConnection.SetLock(connectorSpacesTable.TableName, createIfNotExists ? DbLockMode.Exclusive : DbLockMode.Shared))
                {
                    var connectorSpace = DbGetConnectorSpace(connectionId, dbConnection);
                    if (connectorSpace == null && createIfNotExists)
                    {
                        connectorSpace = CreateConnectorSpaceInMemory(connectionId);
                        DbCreateConnectorSpace(connectorSpace, dbConnection);
                    }

                    // Null when the row is missing and createIfNotExists is false.
                    return connectorSpace;
                }
            }
        }

        /// <summary>
        /// Enumerates all connector spaces
        /// </summary>
        public IEnumerable<IConnectorSpace> EnumerateExistingConnectorSpaces()
        {
            // The connection and shared lock stay open until the caller finishes or disposes the
            // enumeration, because this is an iterator; a caller that stops early still releases
            // them through disposal.
            using (var dbConnection = connectionProvider.CreateDbConnection())
            using (dbConnection.SetLock(connectorSpacesTable.TableName, DbLockMode.Shared))
            {
                var query = dbConnection.Select(connectorSpacesTable.TableName);
                foreach (var row in query)
                {
                    yield return CreateConnectorSpaceInMemory(row);
                }
            }
        }

        /// <summary>
        /// Removes connector space if it exists. 
        /// If connector space does not exist, does nothing
        /// </summary>
        /// <param name="connectionId">Identifier for connector space to delete</param>
        public void RemoveConnectorSpace(Guid connectionId)
        {
            using (var dbConnection = connectionProvider.CreateDbConnection())
            using (dbConnection.SetLock(connectorSpacesTable.TableName, DbLockMode.Exclusive))
            {
                var connectorSpace = DbGetConnectorSpace(connectionId, dbConnection);
                if (connectorSpace != null)
                {
                    DbRemoveConnectorSpace(connectorSpace, dbConnection);
                }
            }
        }

        private ConnectorSpaceImpl DbGetConnectorSpace(Guid connectionId, IQcDbConnection dbConnection)
        {
            // The connection id is the primary key, so at most one row matches and FirstOrDefault
            // gives null when none does.
            return dbConnection.Select(connectorSpacesTable.TableName, new EqualColumnFilter(ConnectorSpacesTable.ConnectionIdColumn, connectionId))
                .Select(CreateConnectorSpaceInMemory).FirstOrDefault();
        }

        private void DbCreateConnectorSpace(ConnectorSpaceImpl connectorSpace, IQcDbConnection dbConnection)
        {
            // Tables and the registry row are created in one transaction, so a failure leaves
            // neither a registered space without tables nor orphan tables.
            using (var transaction = dbConnection.BeginTransaction())
            {
                connectorSpace.CreateTables(dbConnection);
                var record = new TableRecord(connectorSpacesTable.Columns);
                record.SetColumnValue(ConnectorSpacesTable.ConnectionIdColumn, connectorSpace.ConnectionId);
                dbConnection.InsertTableRecord(connectorSpacesTable.TableName, record);
                transaction.Commit();
            }
        }

        private void DbRemoveConnectorSpace(ConnectorSpaceImpl connectorSpace, IQcDbConnection dbConnection)
        {
            using (var transaction = dbConnection.BeginTransaction())
            {
                // Dropping the per-connection tables and deleting the registry row commit
                // together; deleting the row also cascades to that connection's sub-space
                // contexts.
                connectorSpace.DropTables(dbConnection);
                var filter = new EqualColumnFilter(ConnectorSpacesTable.ConnectionIdColumn, connectorSpace.ConnectionId);
                dbConnection.DeleteFrom(connectorSpacesTable.TableName, filter);
                transaction.Commit();
            }
        }

        private ConnectorSpaceImpl CreateConnectorSpaceInMemory(Guid connectionId)
        {
            return new ConnectorSpaceImpl(connectionId, this, connectionProvider);
        }

        private ConnectorSpaceImpl CreateConnectorSpaceInMemory(IDataRecord record)
        {
            // The column is declared uniqueidentifier, so the cast to Guid holds for any stored
            // row.
            var connectionId = (Guid)record[ConnectorSpacesTable.ConnectionIdColumn.Name];
            return CreateConnectorSpaceInMemory(connectionId);
        }

        /// <summary>
        /// Returns null when no context row exists for this connection and object type, or when its
        /// stored XML is null or empty.
        /// </summary>
        internal ImportContext GetContext(Guid connectionId, string objectType, IQcDbConnection dbConnection)
        {
            var filters = new[]
            {
                new EqualColumnFilter(ConnectorSubSpacesTable.ConnectionIdColumn, connectionId), 
                new EqualColumnFilter(ConnectorSubSpacesTable.ObjectTypeColumn, objectType)
            };

            // Context reads and writes lock the connector spaces table rather than the sub-spaces
            // table, so they are serialized against creating and removing spaces.
            using (dbConnection.SetLock(connectorSpacesTable.TableName, DbLockMode.Shared))
            {
                var serializedContext = dbConnection.SelectScalar<string>(subSpacesTable.TableName, ConnectorSubSpacesTable.ContextColumn, filters);
                if (!string.IsNullOrEmpty(serializedContext))
                {
                    return XmlTools.CreateFromXmlString<ImportContext>(serializedContext);
                }
            }

            return null;
        }

        internal void SaveContext(Guid connectionId, string objectType, ImportContext context, IQcDbConnection dbConnection)
        {
            var saveRecord = new TableRecord(subSpacesTable.Columns);
            saveRecord.SetColumnValue(ConnectorSubSpacesTable.ConnectionIdColumn, connectionId);
            saveRecord.SetColumnValue(ConnectorSubSpacesTable.ObjectTypeColumn, objectType);
            saveRecord.SetColumnValue(ConnectorSubSpacesTable.ContextColumn, XmlTools.GetXmlRepresentation(context));
            // Connection id plus object type identify the row: an existing context is overwritten,
            // otherwise a new row is inserted.
            var searchKeys = new[] { ConnectorSubSpacesTable.ConnectionIdColumn, ConnectorSubSpacesTable.ObjectTypeColumn };
            using (dbConnection.SetLock(connectorSpacesTable.TableName, DbLockMode.Exclusive))
            {
                dbConnection.UpdateOrInsertTableRecord(subSpacesTable.TableName, saveRecord, searchKeys);
            }
        }
    }
}
