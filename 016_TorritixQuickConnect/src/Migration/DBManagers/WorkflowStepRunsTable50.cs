/*
 * Describes the schema of the sh_workflowStepRuns table, where each row records one run of a
 * workflow step. A row holds its own identity key, the id of its parent workflow run, the ids and
 * names of the service, step, connection pair, object-type pair, connections and object types, XML
 * run configuration and counters, start and end times, and an error message. Each column is a
 * static TableColumn shared by all instances. The constructor registers the columns and adds a
 * foreign key to the workflow runs table.
 */
using System;
using System.Data;
using Torritix.QuickConnect.QcProjects.Tables;

namespace Torritix.QuickConnect.Migration.DBManagers
{
    class WorkflowStepRunsTable50 : StorageTable
    {
        /// <summary>
        /// Row key, generated by SQL Server as an identity that starts at 1 and increases by 1; the
        /// only column defined with the extra true argument.
        /// </summary>
        public static readonly TableColumn RunIdColumn = new TableColumn(
            "runId",
            "bigint identity(1,1) primary key",
            SqlDbType.BigInt,
            true);
        /// <summary>
        /// Parent workflow run of this step run; the constructor binds it by foreign key to
        /// WorkflowRunsTable50.RunIdColumn.
        /// </summary>
        public static readonly TableColumn WorkflowRunIdColumn = new TableColumn(
            "workflowRunId",
            "bigint not null",
            SqlDbType.BigInt);
        public static readonly TableColumn ServiceIdColumn = new TableColumn(
            "serviceId",
            "uniqueidentifier not null",
            SqlDbType.UniqueIdentifier);
        /// <summary>
        /// Nullable, unlike the id columns; a row may carry a service id without a stored name.
        /// </summary>
        public static readonly TableColumn ServiceNameColumn = new TableColumn(
            "serviceName",
            "nvarchar(1024)",
            SqlDbType.NVarChar);
        public static readonly TableColumn WorkflowStepIdColumn = new TableColumn(
            "workflowStepId",
            "uniqueidentifier not null",
            SqlDbType.UniqueIdentifier);
        public static readonly TableColumn LinkedConnectionsPairIdColumn = new TableColumn(
            "linkedConnectionsPairId",
            "uniqueidentifier not null",
            SqlDbType.UniqueIdentifier);
        public static readonly TableColumn LinkedObjectTypesPairIdColumn = new TableColumn(
            "linkedObjectTypesPairId",
            "uniqueidentifier not null",
            SqlDbType.UniqueIdentifier);
        public static readonly TableColumn SourceConnectionIdColumn = new TableColumn(
            "sourceConnectionId",
            "uniqueidentifier not null",
            SqlDbType.UniqueIdentifier);
        public static readonly TableColumn TargetConnectionIdColumn = new TableColumn(
            "targetConnectionId",
            "uniqueidentifier not null",
            SqlDbType.UniqueIdentifier);
        public static readonly TableColumn SourceConnectionNameColumn = new TableColumn(
            "sourceConnectionName",
            "nvarchar(1024) not null",
            SqlDbType.NVarChar);
        public static readonly TableColumn TargetConnectionNameColumn = new TableColumn(
            "targetConnectionName",
            "nvarchar(1024) not null",
            SqlDbType.NVarChar);
        public static readonly TableColumn SourceObjectTypeColumn = new TableColumn(
            "sourceObjectType",
            "nvarchar(1024) not null",
            SqlDbType.NVarChar);
        public static readonly TableColumn TargetObjectTypeColumn = new TableColumn(
            "targetObjectType",
            "nvarchar(1024) not null",
            SqlDbType.NVarChar);
        /// <summary>
        /// The run configuration and counters are stored as SQL xml values rather than as separate
        /// columns.
        /// </summary>
        public static readonly TableColumn RunConfigurationColumn = new TableColumn(
            "runConfiguration",
            "xml",
            SqlDbType.Xml);
        /// <summary>
        /// Start, end and error columns are nullable, so a row can exist before a run finishes or
        /// when it had no error.
        /// </summary>
        public static readonly TableColumn StartTimeColumn = new TableColumn(
            "startTime",
            "datetime",
            SqlDbType.DateTime);
        public static readonly TableColumn EndTimeColumn = new TableColumn(
            "endTime",
            "datetime",
            SqlDbType.DateTime);
        public static readonly TableColumn ErrorMessageColumn = new TableColumn(
            "errorMessage",
            "nvarchar(1024)",
            SqlDbType.NVarChar);
        public static readonly TableColumn CountersColumn = new TableColumn(
            "counters",
            "xml",
            SqlDbType.Xml);

        /// <summary>
        /// The passed workflow runs table is used only for its TableName in the foreign key; the
        /// referenced column is always the static WorkflowRunsTable50.RunIdColumn.
        /// </summary>
        public WorkflowStepRunsTable50(WorkflowRunsTable50 workflowRunsTable)
            : base("sh_workflowStepRuns")
        {
            // Columns are registered in this order, which is the order the collection holds them
            // in.
            Columns.AddColumn(RunIdColumn);
            Columns.AddColumn(WorkflowRunIdColumn);
            Columns.AddColumn(ServiceIdColumn);
            Columns.AddColumn(ServiceNameColumn);
            Columns.AddColumn(WorkflowStepIdColumn);
            Columns.AddColumn(LinkedConnectionsPairIdColumn);
            Columns.AddColumn(LinkedObjectTypesPairIdColumn);
            Columns.AddColumn(SourceConnectionIdColumn);
            Columns.AddColumn(TargetConnectionIdColumn);
            Columns.AddColumn(SourceConnectionNameColumn);
            Columns.AddColumn(TargetConnectionNameColumn);
            Columns.AddColumn(SourceObjectTypeColumn);
            Columns.AddColumn(TargetObjectTypeColumn);
            Columns.AddColumn(RunConfigurationColumn);
            Columns.AddColumn(StartTimeColumn);
            Columns.AddColumn(EndTimeColumn);
            Columns.AddColumn(ErrorMessageColumn);
            Columns.AddColumn(CountersColumn);

            // With the no-action delete rule, deleting a workflow run is not cascaded to its
            // step-run rows.
            ForeignKeys.Add(new TableForeignKey(WorkflowRunIdColumn, workflowRunsTable.TableName, WorkflowRunsTable50.RunIdColumn, OnDeleteActions.NoAction));
        }

    }
}
