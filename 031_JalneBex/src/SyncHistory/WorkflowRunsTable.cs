/*
 * Defines the sh_workflowRuns table, the top of the workflow history: each row is one run of a
 * workflow with its service, workflow id and configuration, timing, schedule flag and error state.
 * It takes no constructor arguments and declares no foreign keys. WorkflowStepRunsTable points a
 * foreign key at its runId, so an instance of this class must exist before the step runs table can
 * be built.
 */
namespace JalneBex.SyncHistory
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Xml.Serialization;
    using JalneBex.QcProjects.Tables;

    /// <summary>
    /// Describes the SQL table for logging workflow runs for
    /// the entire sync history library.
    /// </summary>
    internal class WorkflowRunsTable : StorageTable
    {
        /// <summary>
        /// runId is the server-assigned identity that WorkflowStepRunsTable.WorkflowRunIdColumn
        /// references; it starts at 1 and rises by 1.
        /// </summary>
        public static readonly TableColumn RunIdColumn = new TableColumn("runId", "bigint identity(1,1) primary key", SqlDbType.BigInt, isIdentity: true);
        public static readonly TableColumn ServiceIdColumn = new TableColumn("serviceId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        public static readonly TableColumn ServiceNameColumn = new TableColumn("serviceName", "nvarchar(1024)", SqlDbType.NVarChar);
        public static readonly TableColumn WorkflowIdColumn = new TableColumn("workflowId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        /// <summary>
        /// workflowConfig is xml not null, so every workflow run row must carry its configuration
        /// when inserted.
        /// </summary>
        public static readonly TableColumn WorkflowConfigColumn = new TableColumn("workflowConfig", "xml not null", SqlDbType.Xml);
        public static readonly TableColumn StartTimeColumn = new TableColumn("startTime", "datetime", SqlDbType.DateTime);
        public static readonly TableColumn EndTimeColumn = new TableColumn("endTime", "datetime", SqlDbType.DateTime);
        public static readonly TableColumn IsScheduledColumn = new TableColumn("isScheduled", "bit", SqlDbType.Bit);
        public static readonly TableColumn ErrorMessageColumn = new TableColumn("errorMessage", "nvarchar(1024)", SqlDbType.NVarChar);
        public static readonly TableColumn HasErrorCountersColumn = new TableColumn("hasErrorCounters", "bit", SqlDbType.TinyInt);

        /// <summary>Constructor</summary>
        public WorkflowRunsTable()
            : base("sh_workflowRuns")
        {
            this.Columns.AddColumn(RunIdColumn);
            this.Columns.AddColumn(ServiceIdColumn);
            this.Columns.AddColumn(ServiceNameColumn);
            this.Columns.AddColumn(WorkflowIdColumn);
            this.Columns.AddColumn(WorkflowConfigColumn);
            this.Columns.AddColumn(StartTimeColumn);
            this.Columns.AddColumn(EndTimeColumn);
            this.Columns.AddColumn(IsScheduledColumn);
            // errorMessage is nvarchar(1024), so a stored message holds at most 1024 characters.
            this.Columns.AddColumn(ErrorMessageColumn);
            this.Columns.AddColumn(HasErrorCountersColumn);
        }
    }
}
