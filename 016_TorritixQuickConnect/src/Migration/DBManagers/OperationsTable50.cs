/*
 * Describes the sh_operations table, with one row per operation of a workflow step run. Each row
 * stores the source object, target object and request as XML, plus a tinyint operation type, a
 * time and an error message. The constructor uses the workflow step runs table only for its name
 * in the single foreign key. That key points at the static WorkflowStepRunsTable50.RunIdColumn and
 * is declared with OnDeleteActions.NoAction.
 */
using System;

using Torritix.QuickConnect.QcProjects.Tables;
using System.Data;

namespace Torritix.QuickConnect.Migration.DBManagers
{
    class OperationsTable50
        : StorageTable
    {
        public static readonly TableColumn IdColumn               = new TableColumn("id",               QcTableCreationStrings.BigIntIdentityPrimaryKeyColumn, SqlDbType.BigInt, true);
        /// <summary>
        /// Declared with the not-null bigint creation string, whereas MappingOperationsTable50
        /// declares its run references with the literal "bigint".
        /// </summary>
        public static readonly TableColumn WorkflowStepRunIdColumn= new TableColumn("workflowStepRunId",QcTableCreationStrings.BigIntNotNullColumn, SqlDbType.BigInt);
        
        /// <summary>
        /// The three XML columns use the plain XmlColumn string, not the NotNull variant.
        /// </summary>
        public static readonly TableColumn SourceObjectColumn     = new TableColumn("sourceObject",     QcTableCreationStrings.XmlColumn,  SqlDbType.Xml);
        public static readonly TableColumn TargetObjectColumn     = new TableColumn("targetObject",     QcTableCreationStrings.XmlColumn,  SqlDbType.Xml);
        public static readonly TableColumn RequestColumn          = new TableColumn("request",          QcTableCreationStrings.XmlColumn,  SqlDbType.Xml);
        
        public static readonly TableColumn OperationTypeColumn    = new TableColumn("operationType",    QcTableCreationStrings.TinyintNotNullColumn,  SqlDbType.TinyInt);
        public static readonly TableColumn TimeColumn             = new TableColumn("time",             QcTableCreationStrings.DateTimeNotNullColumn, SqlDbType.DateTime);

        public static readonly TableColumn ErrorMessageColumn     = new TableColumn("errorMessage",     QcTableCreationStrings.NVarchar1024, SqlDbType.NVarChar);
        
        
        public OperationsTable50(WorkflowStepRunsTable50 workflowStepRunsTable)
            : base("sh_operations")
        {
            Columns.AddColumn(IdColumn);
            Columns.AddColumn(WorkflowStepRunIdColumn);

            Columns.AddColumn(SourceObjectColumn);
            Columns.AddColumn(TargetObjectColumn);
            Columns.AddColumn(RequestColumn);

            Columns.AddColumn(OperationTypeColumn);
            Columns.AddColumn(TimeColumn);

            Columns.AddColumn(ErrorMessageColumn);


            ForeignKeys.Add(new TableForeignKey(WorkflowStepRunIdColumn, workflowStepRunsTable.TableName, WorkflowStepRunsTable50.RunIdColumn, OnDeleteActions.NoAction));
        }
    };
};
