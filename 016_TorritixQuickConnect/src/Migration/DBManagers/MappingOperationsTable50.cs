/*
 * Describes the sh_mappingOperations table, with one row per mapping operation. Each row holds the
 * source and target objects as XML, a tinyint mapping type and a time, and is linked to both a
 * workflow step run and a mapping run. The columns are public static so other code can name them
 * without an instance. The constructor needs the workflow step runs and mapping runs tables
 * already built, because it names them in its two foreign keys.
 */
using System;

using System.Xml;

using System.Data;

using Torritix.QuickConnect.QcProjects;
using Torritix.QuickConnect.QcProjects.Tables;
using Torritix.QuickConnect.Migration;

namespace Torritix.QuickConnect.Migration.DBManagers
{
    class MappingOperationsTable50
        : StorageTable
    {
        public static readonly TableColumn IdColumn = new TableColumn("id", QcTableCreationStrings.BigIntIdentityPrimaryKeyColumn, SqlDbType.BigInt, true);
        
        /// <summary>
        /// Both run references are declared with the literal SQL type text "bigint" rather than a
        /// shared creation string, unlike the other columns here.
        /// </summary>
        public static readonly TableColumn WorkflowStepRunIdColumn = new TableColumn("workflowStepRunId", "bigint", SqlDbType.BigInt);
        public static readonly TableColumn MappingRunIdColumn = new TableColumn("mappingRunId", "bigint", SqlDbType.BigInt);
        
        public static readonly TableColumn SourceObjectColumn = new TableColumn("sourceObject", QcTableCreationStrings.XmlColumn_NotNull, SqlDbType.Xml);
        public static readonly TableColumn TargetObjectColumn = new TableColumn("targetObject", QcTableCreationStrings.XmlColumn_NotNull, SqlDbType.Xml);
        
        public static readonly TableColumn MappingTypeColumn = new TableColumn("mappingType", QcTableCreationStrings.TinyintNotNullColumn, SqlDbType.TinyInt);
        
        public static readonly TableColumn TimeColumn = new TableColumn("time", QcTableCreationStrings.DateTimeNotNullColumn, SqlDbType.DateTime);

        
        public MappingOperationsTable50(WorkflowStepRunsTable50 workflowStepRunsTable, MappingRunsTable50 mappingRunsTable)
            : base("sh_mappingOperations")
        {
            Columns.AddColumn(IdColumn);
            
            Columns.AddColumn(WorkflowStepRunIdColumn);
            Columns.AddColumn(MappingRunIdColumn);
            
            Columns.AddColumn(SourceObjectColumn);
            Columns.AddColumn(TargetObjectColumn);
            
            Columns.AddColumn(MappingTypeColumn);
            
            Columns.AddColumn(TimeColumn);
            
            // Each key takes the referenced table name from the passed instance but the referenced
            // column from the static RunIdColumn field. Both use OnDeleteActions.NoAction, so no
            // cascading delete is requested.
            ForeignKeys.Add(new TableForeignKey(WorkflowStepRunIdColumn, workflowStepRunsTable.TableName, WorkflowStepRunsTable50.RunIdColumn, OnDeleteActions.NoAction));
            ForeignKeys.Add(new TableForeignKey(MappingRunIdColumn, mappingRunsTable.TableName, MappingRunsTable50.RunIdColumn, OnDeleteActions.NoAction));
        }
    }
}
