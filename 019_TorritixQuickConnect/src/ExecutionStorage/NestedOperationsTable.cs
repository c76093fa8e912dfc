/*
 * Describes the per-step-run table of nested operations. Each row has an int id, a parent
 * operation id, a cookie of up to 256 characters, optional xml source, target, request and
 * back-sync request bodies, and a tinyint operation type. Unlike the identity-keyed tables, this
 * key is added afterwards as a named primary key constraint.
 */
using System.Data;
using Torritix.QuickConnect.QcProjects.Tables;

namespace Torritix.QuickConnect.ExecutionStorage
{
  internal class NestedOperationsTable : StorageTable
  {
    /// <summary>
    /// A plain int with no identity, so each insert must supply the id.
    /// </summary>
    public static readonly TableColumn IdColumn = new TableColumn("id", "int", SqlDbType.Int);
    public static readonly TableColumn ParentOperationIdColumn = new TableColumn("parentId", "int not null", SqlDbType.Int);
    public static readonly TableColumn CookieColumn = new TableColumn("cookie", "nvarchar(256) not null", SqlDbType.NVarChar);
    public static readonly TableColumn SourceObjectColumn = new TableColumn("sourceObject", "xml", SqlDbType.Xml);
    public static readonly TableColumn TargetObjectColumn = new TableColumn("targetObject", "xml", SqlDbType.Xml);
    public static readonly TableColumn RequestColumn = new TableColumn("request", "xml", SqlDbType.Xml);
    public static readonly TableColumn BackSyncRequestColumn = new TableColumn("backSyncRequest", "xml", SqlDbType.Xml);
    public static readonly TableColumn OperationTypeColumn = new TableColumn("operationType", "tinyint not null", SqlDbType.TinyInt);

    /// <example>
    /// For my sql: ALTER TABLE [table-name] ADD CONSTRAINT [constraint-name] PRIMARY KEY
    /// For ms sql: ALTER TABLE [table-name] ADD CONSTRAINT [constraint-name] PRIMARY KEY NONCLUSTERED
    /// </example>
    public NestedOperationsTable(long workflowRunId, long stepRunId) : base(TableUtils.GetTableName(workflowRunId, stepRunId, "nestedOperations"))
    {
      Columns.AddColumn(IdColumn);
      Columns.AddColumn(ParentOperationIdColumn);
      Columns.AddColumn(CookieColumn);
      Columns.AddColumn(SourceObjectColumn);
      Columns.AddColumn(TargetObjectColumn);
      Columns.AddColumn(RequestColumn);
      Columns.AddColumn(BackSyncRequestColumn);
      Columns.AddColumn(OperationTypeColumn);

      // Indexes parentId so that the rows under a given parent operation can be looked up.
      Indexes.Add(new TableIndex("parentIdIdx", ParentOperationIdColumn));

      // The constraint is named PK_ followed by the table name, so a table named T gets PK_T.
      SetPrimaryKeyConstraint(string.Format("PK_{0}",TableName), IdColumn);
    }
  }
}
