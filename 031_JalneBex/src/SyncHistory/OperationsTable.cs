/*
 * Defines the sh_operations table, which records single operations of a workflow step run: the
 * source and target objects and the request as XML, an operation type code, a time and an error
 * message. Its constructor needs the WorkflowStepRunsTable instance so it can point a foreign key
 * at that table's name.
 */
namespace JalneBex.SyncHistory
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Xml.Serialization;
    using JalneBex.QcProjects.Tables;

    /// <summary>
    /// Describes the SQL table for logging operations for
    /// the entire sync history library.
    /// </summary>
    internal class OperationsTable : StorageTable
    {
        public static readonly TableColumn IdColumn = new TableColumn("id", "bigint identity(1,1) primary key", SqlDbType.BigInt, isIdentity: true);
        public static readonly TableColumn WorkflowStepRunIdColumn = new TableColumn("workflowStepRunId", "bigint not null", SqlDbType.BigInt);
        public static readonly TableColumn SourceObjectColumn = new TableColumn("sourceObject", "xml", SqlDbType.Xml);
        public static readonly TableColumn TargetObjectColumn = new TableColumn("targetObject", "xml", SqlDbType.Xml);
        public static readonly TableColumn RequestColumn = new TableColumn("request", "xml", SqlDbType.Xml);
        /// <summary>
        /// operationType is a tinyint not null, so the stored code must fall in 0 to 255 and must
        /// always be supplied.
        /// </summary>
        public static readonly TableColumn OperationTypeColumn = new TableColumn("operationType", "tinyint not null", SqlDbType.TinyInt);
        public static readonly TableColumn TimeColumn = new TableColumn("time", "datetime not null", SqlDbType.DateTime);
        public static readonly TableColumn ErrorMessageColumn = new TableColumn("errorMessage", "nvarchar(1024)", SqlDbType.NVarChar);

        /// <summary>Constructor</summary>
        /// <param name="workflowStepRunsTable"></param>
        public OperationsTable(WorkflowStepRunsTable workflowStepRunsTable)
            : base("sh_operations")
        {
            this.Columns.AddColumn(IdColumn);
            this.Columns.AddColumn(WorkflowStepRunIdColumn);
            this.Columns.AddColumn(SourceObjectColumn);
            this.Columns.AddColumn(TargetObjectColumn);
            this.Columns.AddColumn(RequestColumn);
            this.Columns.AddColumn(OperationTypeColumn);
            this.Columns.AddColumn(TimeColumn);
            this.Columns.AddColumn(ErrorMessageColumn);

            // workflowStepRunId references the runId of the step runs table and is marked for
            // cascade delete, so removing a step run is set up to remove its operations too. The
            // referenced table name comes from the instance passed in, while the column comes from
            // the static field.
            this.ForeignKeys.Add(new TableForeignKey(WorkflowStepRunIdColumn, workflowStepRunsTable.TableName, WorkflowStepRunsTable.RunIdColumn, OnDeleteActions.CascadeDelete));
        }
    }
}
