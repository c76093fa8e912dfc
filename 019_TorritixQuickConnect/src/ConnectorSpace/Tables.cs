/*
 * Declares the SQL Server tables behind connector spaces: a shared registry with one row per
 * connection, a shared table of per-object-type contexts, and per-connection object and reference
 * tables whose names derive from the connection id. Each class lists its columns, keys, indexes
 * and foreign keys through the StorageTable base. Column definitions are static, so instances of
 * one class differ only in table name and in what their constraints point to. Cascade-delete
 * foreign keys tie reference rows to their root objects and context rows to their connection.
 */
using System;
using System.Data;
using Torritix.QuickConnect.QcProjects.Tables;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ConnectorSpace
{
  internal class ConnectorSpaceReferencesTable : StorageTable
  {
    /// <summary>
    /// Identity surrogate key, because reference rows carry no unique natural key.
    /// </summary>
    public static readonly TableColumn IdColumn = new TableColumn("id", "bigint identity(1,1) primary key", SqlDbType.BigInt, autoGenerate: true);
    public static readonly TableColumn RootObjectIdColumn = new TableColumn("rootObjectId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
    public static readonly TableColumn RootObjectTypeColumn = new TableColumn("rootObjectType", "nvarchar(256) not null", SqlDbType.NVarChar);
    public static readonly TableColumn ReferenceAttributeNameColumn = new TableColumn("attrName", "nvarchar(256) not null", SqlDbType.NVarChar);
    public static readonly TableColumn ObjectIdColumn = new TableColumn("objectId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
    public static readonly TableColumn ObjectTypeColumn = new TableColumn("objectType", "nvarchar(256) not null", SqlDbType.NVarChar);
    public static readonly TableColumn SystemEntryColumn = new TableColumn("systemEntry", "xml not null", SqlDbType.Xml);

    /// <summary>
    /// Named after the main table, e.g. connectorSpace_ plus 32 hex digits plus _references, so
    /// each connection gets its own references table.
    /// </summary>
    public ConnectorSpaceReferencesTable(ConnectorSpaceTable mainTable) : base(mainTable.TableName + "_references")
    {
      Columns.AddColumn(IdColumn);
      Columns.AddColumn(RootObjectIdColumn);
      Columns.AddColumn(RootObjectTypeColumn);
      Columns.AddColumn(ReferenceAttributeNameColumn);
      Columns.AddColumn(ObjectIdColumn);
      Columns.AddColumn(ObjectTypeColumn);
      Columns.AddColumn(SystemEntryColumn);

      // Covers lookups of one root object's references under one attribute name.
      var mainIndex = new TableColumnCollection { RootObjectIdColumn, RootObjectTypeColumn, ReferenceAttributeNameColumn };
      Indexes.Add(new TableIndex("mainIdx", mainIndex));

      var columns = new TableColumnCollection { RootObjectIdColumn, RootObjectTypeColumn };
      var refColumns = new TableColumnCollection { ConnectorSpaceTable.ObjectIdColumn, ConnectorSpaceTable.ObjectTypeColumn };
      // The foreign key uses both root columns to match the main table's two-column primary key;
      // deleting an object removes its reference rows.
      ForeignKeys.Add(new TableForeignKey(columns, mainTable.TableName, refColumns, OnDeleteActions.CascadeDelete));
    }
  }

  internal class ConnectorSpacesTable : StorageTable
  {
    /// <summary>
    /// Primary key, so a connection id can be registered at most once.
    /// </summary>
    public static readonly TableColumn ConnectionIdColumn = new TableColumn("connectionId", "uniqueidentifier primary key", SqlDbType.UniqueIdentifier);

    public ConnectorSpacesTable()
      : base("connectorSpaces")
    {
      Columns.AddColumn(ConnectionIdColumn);
    }
  }

  internal class ConnectorSpaceTable : StorageTable
  {
    public static readonly TableColumn ObjectIdColumn = new TableColumn("objectId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
    public static readonly TableColumn ObjectTypeColumn = new TableColumn("objectType", "nvarchar(256) not null", SqlDbType.NVarChar);
    public static readonly TableColumn SystemEntryColumn = new TableColumn("systemEntry", "xml not null", SqlDbType.Xml);
    public static readonly TableColumn LoadedRefAttrsColumn = new TableColumn("loadedRefAttrs", "xml", SqlDbType.Xml);

    public ConnectorSpaceTable(Guid connectionId)
      : base("connectorSpace_" + connectionId.ToString("N"))
    {
      Columns.AddColumn(ObjectIdColumn);
      Columns.AddColumn(ObjectTypeColumn);
      Columns.AddColumn(SystemEntryColumn);
      Columns.AddColumn(LoadedRefAttrsColumn);
      // The key is object id plus type, so the same id may appear once under each object type.
      SetPrimaryKeyConstraint(string.Format("PK_{0}", TableName), new TableColumn[] { ObjectIdColumn, ObjectTypeColumn });
    }
  }

  internal class ConnectorSubSpacesTable : StorageTable
  {
    public static readonly TableColumn IdColumn = new TableColumn("id", "bigint identity(1,1) primary key", SqlDbType.BigInt, autoGenerate: true);
    public static readonly TableColumn ConnectionIdColumn = new TableColumn("connectionId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
    public static readonly TableColumn ObjectTypeColumn = new TableColumn("objectType", "nvarchar(256) not null", SqlDbType.NVarChar);
    /// <summary>
    /// Nullable; GetContext treats a null or empty value as no context.
    /// </summary>
    public static readonly TableColumn ContextColumn = new TableColumn("context", "xml", SqlDbType.Xml);

    public ConnectorSubSpacesTable(ConnectorSpacesTable mainTable)
      : base("connectorSubSpaces")
    {
      Columns.AddColumn(IdColumn);
      Columns.AddColumn(ConnectionIdColumn);
      Columns.AddColumn(ObjectTypeColumn);
      Columns.AddColumn(ContextColumn);

      // No unique constraint on connection id and object type is declared here; SaveContext keys
      // its upsert on that pair.
      ForeignKeys.Add(new TableForeignKey(ConnectionIdColumn, mainTable.TableName, ConnectorSpacesTable.ConnectionIdColumn, OnDeleteActions.CascadeDelete));
    }
  }
}
