/*
 * Defines a per-connection attribute-name column, named attrName_ followed by the connection id as
 * 32 hex digits, and keeps that id so the column can be found by connection.
 */
using System;
using System.Data;
using Torritix.QuickConnect.QcProjects.Tables;

namespace Torritix.QuickConnect.MappingStorage
{
  internal class AttributeNameColumn : TableColumn
  {
    public readonly Guid ConnectionId;

    public AttributeNameColumn(Guid connectionId)
      : base(ColumnName(connectionId), "nvarchar(256) not null", SqlDbType.NVarChar)
    {
      ConnectionId = connectionId;
    }

    static string ColumnName(Guid connectionId)
    {
      return "attrName_" + connectionId.ToString("N");
    }
  }
}
