/*
 * Defines the sh_workflowStepRuns table, where each row is one step of a workflow run: its
 * service, step id, the linked connection and object type pairs seen as source and target,
 * configuration, timing, error message and counters. It sits between the workflow runs and
 * operations tables. Its constructor needs a WorkflowRunsTable to build a foreign key to it, and
 * OperationsTable in turn needs an instance of this class, so the three must be built in the order
 * workflow runs, step runs, operations.
 */
namespace JalneBex.SyncHistory
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Xml.Serialization;
    using JalneBex.QcProjects.Tables;

    /// <summary>
    /// Describes the SQL table for logging workflow step runs for
    /// the entire sync history library.
    /// </summary>
    internal class WorkflowStepRunsTable : StorageTable
    {
        /// <summary>
        /// runId is the server-assigned identity that OperationsTable.WorkflowStepRunIdColumn
        /// refers to. Because it is a static field, OperationsTable can read it without an
        /// instance, while the table name comes from the instance it is given.
        /// </summary>
        public static readonly TableColumn RunIdColumn = new TableColumn("runId", "bigint identity(1,1) primary key", SqlDbType.BigInt, isIdentity: true);
        /// <summary>
        /// workflowRunId is bigint not null, matching the bigint identity of
        /// WorkflowRunsTable.runId, so each step run must name the workflow run that owns it.
        /// </summary>
        public static readonly TableColumn WorkflowRunIdColumn = new TableColumn("workflowRunId", "bigint not null", SqlDbType.BigInt);
        public static readonly TableColumn ServiceIdColumn = new TableColumn("serviceId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        public static readonly TableColumn ServiceNameColumn = new TableColumn("serviceName", "nvarchar(1024)", SqlDbType.NVarChar);
        public static readonly TableColumn WorkflowStepIdColumn = new TableColumn("workflowStepId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        public static readonly TableColumn LinkedConnectionsPairIdColumn = new TableColumn("linkedConnectionsPairId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        public static readonly TableColumn LinkedObjectTypesPairIdColumn = new TableColumn("linkedObjectTypesPairId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        /// <summary>
        /// Connections and object types are kept as source and target here, while MappingRunsTable
        /// names the same kinds of columns connection1/connection2 and objectType1/objectType2.
        /// </summary>
        public static readonly TableColumn SourceConnectionIdColumn = new TableColumn("sourceConnectionId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        public static readonly TableColumn TargetConnectionIdColumn = new TableColumn("targetConnectionId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        public static readonly TableColumn SourceConnectionNameColumn = new TableColumn("sourceConnectionName", "nvarchar(1024) not null", SqlDbType.NVarChar);
        public static readonly TableColumn TargetConnectionNameColumn = new TableColumn("targetConnectionName", "nvarchar(1024) not null", SqlDbType.NVarChar);
        public static readonly TableColumn SourceObjectTypeColumn = new TableColumn("sourceObjectType", "nvarchar(1024) not null", SqlDbType.NVarChar);
        public static readonly TableColumn TargetObjectTypeColumn = new TableColumn("targetObjectType", "nvarchar(1024) not null", SqlDbType.NVarChar);
        public static readonly TableColumn RunConfigurationColumn = new TableColumn("runConfiguration", "xml", SqlDbType.Xml);
        /// <summary>
        /// startTime and endTime are SQL datetime, so a DateTime outside the SqlDateTime limits has
        /// to be clamped first, which DateTimeLimitsCorrector.GetCorrectedValue does.
        /// </summary>
        public static readonly TableColumn StartTimeColumn = new TableColumn("startTime", "datetime", SqlDbType.DateTime);
        public static readonly TableColumn EndTimeColumn = new TableColumn("endTime", "datetime", SqlDbType.DateTime);
        public static readonly TableColumn ErrorMessageColumn = new TableColumn("errorMessage", "nvarchar(1024)", SqlDbType.NVarChar);
        public static readonly TableColumn CountersColumn = new TableColumn("counters", "xml", SqlDbType.Xml);

        /// <summary>Constructor</summary>
        /// <param name="workflowRunsTable"></param>
        public WorkflowStepRunsTable(WorkflowRunsTable workflowRunsTable)
            : base("sh_workflowStepRuns")
        {
            this.Columns.AddColumn(RunIdColumn);
            this.Columns.AddColumn(WorkflowRunIdColumn);
            this.Columns.AddColumn(ServiceIdColumn);
            this.Columns.AddColumn(ServiceNameColumn);
            this.Columns.AddColumn(WorkflowStepIdColumn);
            this.Columns.AddColumn(LinkedConnectionsPairIdColumn);
            this.Columns.AddColumn(LinkedObjectTypesPairIdColumn);
            this.Columns.AddColumn(SourceConnectionIdColumn);
            this.Columns.AddColumn(TargetConnectionIdColumn);
            this.Columns.AddColumn(SourceConnectionNameColumn);
            this.Columns.AddColumn(TargetConnectionNameColumn);
            this.Columns.AddColumn(SourceObjectTypeColumn);
            this.Columns.AddColumn(TargetObjectTypeColumn);
            this.Columns.AddColumn(RunConfigurationColumn);
            this.Columns.AddColumn(StartTimeColumn);
            this.Columns.AddColumn(EndTimeColumn);
            this.Columns.AddColumn(ErrorMessageColumn);
            this.Columns.AddColumn(CountersColumn);

            // The foreign key is marked for cascade delete. Removing a workflow run is therefore
            // set up to remove its step runs and, through the key in OperationsTable, their
            // operations.
            this.ForeignKeys.Add(new TableForeignKey(WorkflowRunIdColumn, workflowRunsTable.TableName, WorkflowRunsTable.RunIdColumn, OnDeleteActions.CascadeDelete));
        }
    }
}
