/*
 * Defines the merged-values table attached to a mapping storage table: each row links to a mapping
 * row and stores one attribute name per connection plus the merged value as XML. The two attribute
 * columns are built per connection, and GetAttributeNameColumn finds the right one by connection
 * id.
 */
using System;
using System.Data;
using Torritix.QuickConnect.QcProjects.Tables;

namespace Torritix.QuickConnect.MappingStorage
{
  internal class MergeStorageTable : StorageTable
  {
    public static readonly TableColumn IdColumn = new TableColumn("id", "bigint identity(1,1) primary key", SqlDbType.BigInt, autoGenerate: true);
    public static readonly TableColumn MappingDataIdColumn = new TableColumn("mappingDataId", "bigint not null", SqlDbType.BigInt);
    public static readonly TableColumn MergedValueColumn = new TableColumn("mergedValue", "xml not null", SqlDbType.Xml);

    public AttributeNameColumn GetAttributeNameColumn(Guid connectionId)
    {
      // Linear scan of the columns; throws InvalidOperationException when no attribute column
      // belongs to connectionId.
      foreach (TableColumn col in Columns)
      {
        var attrCol = col as AttributeNameColumn;
        if (attrCol != null && attrCol.ConnectionId == connectionId)
          return attrCol;
      }
      throw new InvalidOperationException(string.Format("Invalid connectionId: {0}", connectionId.ToString("N")));
    }

    public MergeStorageTable(MappingStorageTable mainTable, Guid connection1Id, Guid connection2Id) : base(mainTable.TableName + "_mergedValues")
    {
      var connection1AttrCol = new AttributeNameColumn(connection1Id);
      var connection2AttrCol = new AttributeNameColumn(connection2Id);
      Columns.AddColumn(IdColumn);
      Columns.AddColumn(MappingDataIdColumn);
      Columns.AddColumn(connection1AttrCol);
      Columns.AddColumn(connection2AttrCol);
      Columns.AddColumn(MergedValueColumn);

      // Deleting a mapping row cascades to its merged values.
      ForeignKeys.Add(new TableForeignKey(MappingDataIdColumn, mainTable.TableName, MappingStorageTable.IdColumn, OnDeleteActions.CascadeDelete));
    }
  }
}
