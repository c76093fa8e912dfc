/*
 * Keeps a registry of connector spaces in the shared connectorSpaces table, one row per connection
 * id, and stores per-object-type import contexts as XML in connectorSubSpaces. Each public call
 * opens its own connection from the provider, takes a named lock on the connectorSpaces table, and
 * then calls the private Db helpers, which run under that lock. Creating or removing a space
 * changes its own tables and its registry row inside one transaction. GetContext and SaveContext
 * instead use a connection the caller passes in and take the lock themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.QcDbConnection;
using Torritix.QuickConnect.QcProjects.Tables;

namespace Torritix.QuickConnect.ConnectorSpace
{
  internal class ConnectorSpaceManager : IConnectorSpaceManager
  {
    /// <summary>
    /// Table definitions are static, so every manager instance shares the same two objects.
    /// </summary>
    private static readonly ConnectorSpacesTable connectorSpacesTable;
    private static readonly ConnectorSubSpacesTable subSpacesTable;
    private readonly IQcDbConnectionProvider connectionProvider;

    /// <summary>
    /// connectorSpacesTable must be built first, because the subSpacesTable constructor reads its
    /// table name for the foreign key.
    /// </summary>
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
    /// Returns null when no row matches and createIfNotExists is false. The exclusive lock is
    /// requested only when the call may insert, so the lookup and the insert run under the same
    /// lock, while plain lookups take a shared one.
    /// </summary>
    public IConnectorSpace GetConnectorSpace(Guid connectionId, bool createIfNotExists)
    {
      using (var dbConnection = connectionProvider.CreateDbConnection())
      using (dbConnection.SetLock(connectorSpacesTable.TableName, createIfNotExists ? DbLockMode.Exclusive : DbLockMode.Shared))
      {
        var connectorSpace = DbGetConnectorSpace(connectionId, dbConnection);
        if (connectorSpace == null)
        {
          if (createIfNotExists)
          {
            connectorSpace = CreateConnectorSpaceInMemory(connectionId);
            DbCreateConnectorSpace(connectorSpace, dbConnection);
          }
        }
        return connectorSpace;
      }
    }

    /// <summary>
    /// Lazily yields one in-memory space per registry row. Because the connection and lock sit
    /// inside an iterator, they are opened on the first MoveNext and kept until the caller finishes
    /// or disposes the enumeration.
    /// </summary>
    public IEnumerable<IConnectorSpace> EnumerateExistingConnectorSpaces()
    {
      using (var dbConnection = connectionProvider.CreateDbConnection())
      using (dbConnection.SetLock(connectorSpacesTable.TableName, DbLockMode.Shared))
      {
        foreach (var record in dbConnection.Select(connectorSpacesTable.TableName))
        {
          yield return CreateConnectorSpaceInMemory(record);
        }
      }
    }

    /// <summary>
    /// Does nothing when no registry row matches connectionId.
    /// </summary>
    public void RemoveConnectorSpace(Guid connectionId)
    {
      using (var dbConnection = connectionProvider.CreateDbConnection())
      using (dbConnection.SetLock(connectorSpacesTable.TableName, DbLockMode.Exclusive))
      {
        var connectorSpace = DbGetConnectorSpace(connectionId, dbConnection);
        if (connectorSpace != null)
          DbRemoveConnectorSpace(connectorSpace, dbConnection);
      }
    }

    private ConnectorSpaceImpl DbGetConnectorSpace(Guid connectionId, IQcDbConnection dbConnection)
    {
      var filter = new EqualColumnFilter(ConnectorSpacesTable.ConnectionIdColumn, connectionId);
      // Maps matching rows to in-memory spaces and takes the first; connectionId is the primary
      // key, so at most one row can match.
      return dbConnection.Select(connectorSpacesTable.TableName, filter).Select(CreateConnectorSpaceInMemory).FirstOrDefault();
    }

    private void DbCreateConnectorSpace(ConnectorSpaceImpl connectorSpace, IQcDbConnection dbConnection)
    {
      using (var tr = dbConnection.BeginTransaction())
      {
        // The space's tables are created before its registry row is inserted, and Commit is
        // reached only if both steps succeed.
        connectorSpace.CreateTables(dbConnection);

        var record = new TableRecord(connectorSpacesTable.Columns);
        record.SetColumnValue(ConnectorSpacesTable.ConnectionIdColumn, connectorSpace.ConnectionId);
        dbConnection.InsertTableRecord(connectorSpacesTable.TableName, record);

        tr.Commit();
      }
    }

    private void DbRemoveConnectorSpace(ConnectorSpaceImpl connectorSpace, IQcDbConnection dbConnection)
    {
      using (var tr = dbConnection.BeginTransaction())
      {
        // Drops the space's own tables before deleting its registry row; deleting that row
        // cascades to its connectorSubSpaces rows through that table's foreign key.
        connectorSpace.DropTables(dbConnection);

        var filter = new EqualColumnFilter(ConnectorSpacesTable.ConnectionIdColumn, connectorSpace.ConnectionId);
        dbConnection.DeleteFrom(connectorSpacesTable.TableName, filter);

        tr.Commit();
      }
    }

    private ConnectorSpaceImpl CreateConnectorSpaceInMemory(Guid connectionId)
    {
      // Builds the object only; nothing is read from or written to the database here.
      return new ConnectorSpaceImpl(connectionId, this, connectionProvider);
    }

    private ConnectorSpaceImpl CreateConnectorSpaceInMemory(System.Data.IDataRecord record)
    {
      // The column value is unboxed straight to Guid, matching the uniqueidentifier column type.
      var connectionId = (Guid)record[ConnectorSpacesTable.ConnectionIdColumn.Name];
      return CreateConnectorSpaceInMemory(connectionId);
    }

    internal ImportedDataContext GetContext(Guid connectionId, string objectType, IQcDbConnection dbConnection)
    {
      var filters = new[]
                      {
                        new EqualColumnFilter(ConnectorSubSpacesTable.ConnectionIdColumn, connectionId),
                        new EqualColumnFilter(ConnectorSubSpacesTable.ObjectTypeColumn, objectType)
                      };

      // Takes a shared lock on connectorSpaces, not on connectorSubSpaces, and releases it in
      // finally even when the read or the XML parsing throws; a null lock object is tolerated.
      var connectorSpacesTableLock = dbConnection.SetLock(connectorSpacesTable.TableName, DbLockMode.Shared);
      try
      {
        var context = dbConnection.SelectScalar<string>(subSpacesTable.TableName, ConnectorSubSpacesTable.ContextColumn, filters);
        // A null or empty context, including the case where no row matches, ends in the null
        // return below.
        if (!string.IsNullOrEmpty(context))
          return Torritix.QuickConnect.UnifiedConnectorModel.Internal.XmlTools.CreateFromXmlString<ImportedDataContext>(context);
      }
      finally
      {
        if (connectorSpacesTableLock != null)
          connectorSpacesTableLock.Dispose();
      }
      return null;
    }

    internal void SaveContext(Guid connectionId, string objectType, ImportedDataContext context, IQcDbConnection dbConnection)
    {
      var record = new TableRecord(subSpacesTable.Columns);
      record.SetColumnValue(ConnectorSubSpacesTable.ConnectionIdColumn, connectionId);
      record.SetColumnValue(ConnectorSubSpacesTable.ObjectTypeColumn, objectType);
      record.SetColumnValue(ConnectorSubSpacesTable.ContextColumn, Torritix.QuickConnect.UnifiedConnectorModel.Internal.XmlTools.GetXmlRepresentation(context));

      // Upsert key: a second save for the same connection and object type replaces the stored
      // context instead of adding a row.
      var keys = new[] { ConnectorSubSpacesTable.ConnectionIdColumn, ConnectorSubSpacesTable.ObjectTypeColumn };
      // Exclusive lock on the same table name that GetContext locks in shared mode.
      var connectorSpacesTableLock = dbConnection.SetLock(connectorSpacesTable.TableName, DbLockMode.Exclusive);
      try
      {
        dbConnection.UpdateOrInsertTableRecord(subSpacesTable.TableName, record, keys);
      }
      finally
      {
        if (connectorSpacesTableLock != null)
          connectorSpacesTableLock.Dispose();
      }
    }
  }
}
