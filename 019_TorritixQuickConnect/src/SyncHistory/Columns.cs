/*
 * Declares the column layouts and foreign keys of six sync-history storage tables. Each class
 * derives from StorageTable and passes its fixed table name to the base constructor. It keeps
 * every column as a static readonly TableColumn built from a column name, a SQL definition string
 * and a SqlDbType, and registers those columns in its constructor. A table that points at another
 * takes that table's instance as a constructor argument and uses its TableName for the foreign
 * key. So WorkflowRunsTable and MappingRunsTable are built first, then WorkflowStepRunsTable, then
 * OperationsTable and MappingOperationsTable, and ReferenceOperationsTable last.
 */
using System.Data.SqlClient;
using System.Data;
using Torritix.QuickConnect.QcProjects.Tables;
using System.Xml;
using Torritix.QuickConnect.ServiceModel;

namespace Torritix.QuickConnect.SyncHistory
{
    // workflow runs
    internal class WorkflowRunsTable : StorageTable
    {
        /// <summary>
        /// Surrogate key of a workflow run; the SQL definition makes it an identity that starts at
        /// 1 and steps by 1, and the trailing true argument is passed only to such identity
        /// primary-key columns in this file. WorkflowStepRunsTable points its workflowRunId foreign
        /// key here.
        /// </summary>
        public static readonly TableColumn RunIdColumn = new TableColumn(
            "runId",
            "bigint identity(1,1) primary key",
            SqlDbType.BigInt, true);
        /// <summary>
        /// The id is declared not null while serviceName below has no not null clause; this id and
        /// name pair recurs in the step-run, operations and mapping-run tables.
        /// </summary>
        public static readonly TableColumn ServiceIdColumn = new TableColumn(
            "serviceId",
            "uniqueidentifier not null",
            SqlDbType.UniqueIdentifier);
        public static readonly TableColumn ServiceNameColumn = new TableColumn(
            "serviceName",
            "nvarchar(1024)",
            SqlDbType.NVarChar);
        public static readonly TableColumn WorkflowIdColumn = new TableColumn(
            "workflowId",
            "uniqueidentifier not null",
            SqlDbType.UniqueIdentifier);
        /// <summary>
        /// The workflow configuration is stored as xml and, unlike runConfiguration in the step-run
        /// and mapping-run tables, is declared not null, so every insert into this table has to
        /// supply it.
        /// </summary>
        public static readonly TableColumn WorkflowConfigColumn = new TableColumn(
            "workflowConfig",
            "xml not null",
            SqlDbType.Xml);
        /// <summary>
        /// Both time columns use datetime with SqlDbType.DateTime and have no not null clause,
        /// matching the time columns of the step-run and mapping-run tables.
        /// </summary>
        public static readonly TableColumn StartTimeColumn = new TableColumn(
            "startTime",
            "datetime",
            SqlDbType.DateTime);
        public static readonly TableColumn EndTimeColumn = new TableColumn(
            "endTime",
            "datetime",
            SqlDbType.DateTime);
        public static readonly TableColumn IsScheduledColumn = new TableColumn(
            "isScheduled",
            "bit",
            SqlDbType.Bit);
        /// <summary>
        /// The error text is capped at 1024 characters by nvarchar(1024); the same cap applies to
        /// every errorMessage, name, object-type, cookie and attrName column in this file.
        /// </summary>
        public static readonly TableColumn ErrorMessageColumn = new TableColumn(
            "errorMessage",
            "nvarchar(1024)",
            SqlDbType.NVarChar);
        public static readonly TableColumn HasErrorCountersColumn = new TableColumn(
            "hasErrorCounters",
            "bit",
            SqlDbType.TinyInt);


        /// <summary>
        /// Takes no other table, so a WorkflowRunsTable can be built before any other table here;
        /// WorkflowStepRunsTable needs this instance for its foreign key.
        /// </summary>
        public WorkflowRunsTable()
            : base("sh_workflowRuns")
        {
            // Columns are registered in the same order as the field declarations above.
            Columns.AddColumn(RunIdColumn);
            Columns.AddColumn(ServiceIdColumn);
            Columns.AddColumn(ServiceNameColumn);
            Columns.AddColumn(WorkflowIdColumn);
            Columns.AddColumn(WorkflowConfigColumn);
            Columns.AddColumn(StartTimeColumn);
            Columns.AddColumn(EndTimeColumn);
            Columns.AddColumn(IsScheduledColumn);
            Columns.AddColumn(ErrorMessageColumn);
            Columns.AddColumn(HasErrorCountersColumn);
        }
    }

    // step runs
    internal class WorkflowStepRunsTable : StorageTable
    {
        /// <summary>
        /// Identity primary key of a step run; workflowStepRunId in both OperationsTable and
        /// MappingOperationsTable references it through foreign keys.
        /// </summary>
        public static readonly TableColumn RunIdColumn = new TableColumn(
            "runId",
            "bigint identity(1,1) primary key",
            SqlDbType.BigInt, true);
        /// <summary>
        /// Parent workflow run of this step, declared bigint not null to match the bigint runId it
        /// references through the foreign key added at the end of the constructor, so each step-run
        /// row has to name an existing workflow run.
        /// </summary>
        public static readonly TableColumn WorkflowRunIdColumn = new TableColumn(
            "workflowRunId",
            "bigint not null",
            SqlDbType.BigInt);
        public static readonly TableColumn ServiceIdColumn = new TableColumn(
            "serviceId",
            "uniqueidentifier not null",
            SqlDbType.UniqueIdentifier);
        public static readonly TableColumn ServiceNameColumn = new TableColumn(
            "serviceName",
            "nvarchar(1024)",
            SqlDbType.NVarChar);
        public static readonly TableColumn WorkflowStepIdColumn = new TableColumn(
            "workflowStepId",
            "uniqueidentifier not null",
            SqlDbType.UniqueIdentifier);
        /// <summary>
        /// The two pair ids and the two connection ids below are required uniqueidentifier values;
        /// MappingRunsTable declares the same linkedConnectionsPairId and linkedObjectTypesPairId
        /// columns.
        /// </summary>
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
        /// <summary>
        /// Connection names and object types are stored beside the ids as required nvarchar(1024)
        /// text, whereas OperationsTable keeps only connection ids and leaves its object-type
        /// columns without a not null clause.
        /// </summary>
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
        public static readonly TableColumn RunConfigurationColumn = new TableColumn(
            "runConfiguration",
            "xml",
            SqlDbType.Xml);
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
        /// <summary>
        /// Per-step counters are held as one xml value rather than separate numeric columns;
        /// WorkflowRunsTable has only a hasErrorCounters column.
        /// </summary>
        public static readonly TableColumn CountersColumn = new TableColumn(
            "counters",
            "xml",
            SqlDbType.Xml);


        /// <summary>
        /// Receives the WorkflowRunsTable instance only to read its TableName for the foreign key;
        /// the referenced column comes from the static WorkflowRunsTable.RunIdColumn.
        /// </summary>
        public WorkflowStepRunsTable(WorkflowRunsTable workflowRunsTable)
            : base("sh_workflowStepRuns")
        {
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

            // Links workflowRunId to runId of the workflow runs table with
            // OnDeleteActions.CascadeDelete, tying each step-run row to its parent run row on
            // deletion.
            ForeignKeys.Add(new TableForeignKey(WorkflowRunIdColumn, workflowRunsTable.TableName, WorkflowRunsTable.RunIdColumn, OnDeleteActions.CascadeDelete));
        }
    }

    // operations
    internal class OperationsTable : StorageTable
    {
        /// <summary>
        /// Identity primary key of an operation and the target of three foreign keys: parentId and
        /// originalOperationId in this same table, and operationId in ReferenceOperationsTable.
        /// </summary>
        public static readonly TableColumn IdColumn = new TableColumn(
            "id",
            "bigint identity(1,1) primary key",
            SqlDbType.BigInt, true);
        /// <summary>
        /// workflowRunId is a plain bigint with no foreign key; in this table only
        /// workflowStepRunId, parentId and originalOperationId get one.
        /// </summary>
        public static readonly TableColumn WorkflowRunIdColumn = new TableColumn(
            "workflowRunId",
            "bigint",
            SqlDbType.BigInt);
        /// <summary>
        /// Unlike the parent link in WorkflowStepRunsTable, this step-run reference carries no not
        /// null clause.
        /// </summary>
        public static readonly TableColumn WorkflowStepRunIdColumn = new TableColumn(
            "workflowStepRunId",
            "bigint",
            SqlDbType.BigInt);
        public static readonly TableColumn SourceConnectionIdColumn = new TableColumn(
            "sourceConnectionId",
            "uniqueidentifier not null",
            SqlDbType.UniqueIdentifier);
        public static readonly TableColumn SourceObjectTypeColumn = new TableColumn(
            "sourceObjectType",
            "nvarchar(1024)",
            SqlDbType.NVarChar);
        /// <summary>
        /// The source, target, request, back-sync request and both result objects are xml columns
        /// without a not null clause, while the connection ids, operationType and time are declared
        /// not null.
        /// </summary>
        public static readonly TableColumn SourceObjectColumn = new TableColumn(
            "sourceObject",
            "xml",
            SqlDbType.Xml);
        public static readonly TableColumn TargetConnectionIdColumn = new TableColumn(
            "targetConnectionId",
            "uniqueidentifier not null",
            SqlDbType.UniqueIdentifier);
        public static readonly TableColumn TargetObjectTypeColumn = new TableColumn(
            "targetObjectType",
            "nvarchar(1024)",
            SqlDbType.NVarChar);
        public static readonly TableColumn TargetObjectColumn = new TableColumn(
            "targetObject",
            "xml",
            SqlDbType.Xml);
        public static readonly TableColumn RequestColumn = new TableColumn(
            "request",
            "xml",
            SqlDbType.Xml);
        public static readonly TableColumn BackSyncRequestColumn = new TableColumn(
            "backSyncRequest",
            "xml",
            SqlDbType.Xml);
        /// <summary>
        /// Operation kind is stored as a required tinyint number.
        /// </summary>
        public static readonly TableColumn OperationTypeColumn = new TableColumn(
            "operationType",
            "tinyint not null",
            SqlDbType.TinyInt);
        public static readonly TableColumn ResultObjectColumn = new TableColumn(
            "resultObject",
            "xml",
            SqlDbType.Xml);
        public static readonly TableColumn BackSyncResultObjectColumn = new TableColumn(
            "backSyncResultObject",
            "xml",
            SqlDbType.Xml);
        public static readonly TableColumn TimeColumn = new TableColumn(
            "time",
            "datetime not null",
            SqlDbType.DateTime);
        public static readonly TableColumn ErrorMessageColumn = new TableColumn(
            "errorMessage",
            "nvarchar(1024)",
            SqlDbType.NVarChar);
        /// <summary>
        /// Optional reference to another row of this same table, backed by the self-referencing
        /// foreign key added in the constructor.
        /// </summary>
        public static readonly TableColumn ParentIdColumn = new TableColumn(
            "parentId",
            "bigint null",
            SqlDbType.BigInt);
        public static readonly TableColumn CookieColumn = new TableColumn(
            "cookie",
            "nvarchar(1024) null",
            SqlDbType.NVarChar);
        public static readonly TableColumn ServiceIdColumn = new TableColumn(
            "serviceId",
            "uniqueidentifier not null",
            SqlDbType.UniqueIdentifier);
        public static readonly TableColumn ServiceNameColumn = new TableColumn(
            "serviceName",
            "nvarchar(1024)",
            SqlDbType.NVarChar);
        /// <summary>
        /// Optional reference to another operation row, also self-referencing through a cascading
        /// foreign key.
        /// </summary>
        public static readonly TableColumn OriginalOperationIdColumn = new TableColumn(
            "originalOperationId",
            "bigint null",
            SqlDbType.BigInt);

        /// <summary>
        /// Needs the WorkflowStepRunsTable instance for the step-run foreign key; the two
        /// self-referencing keys use this table's own TableName, so no further table is required.
        /// </summary>
        public OperationsTable(WorkflowStepRunsTable workflowStepRunsTable)
            : base("sh_operations")
        {
            Columns.AddColumn(IdColumn);
            Columns.AddColumn(WorkflowRunIdColumn);
            Columns.AddColumn(WorkflowStepRunIdColumn);
            Columns.AddColumn(SourceConnectionIdColumn);
            Columns.AddColumn(SourceObjectTypeColumn);
            Columns.AddColumn(SourceObjectColumn);
            Columns.AddColumn(TargetConnectionIdColumn);
            Columns.AddColumn(TargetObjectTypeColumn);
            Columns.AddColumn(TargetObjectColumn);
            Columns.AddColumn(RequestColumn);
            Columns.AddColumn(BackSyncRequestColumn);
            Columns.AddColumn(OperationTypeColumn);
            Columns.AddColumn(ResultObjectColumn);
            Columns.AddColumn(BackSyncResultObjectColumn);
            Columns.AddColumn(TimeColumn);
            Columns.AddColumn(ErrorMessageColumn);
            // Registration order differs from field order here: cookie is added before parentId,
            // and serviceId, serviceName and originalOperationId follow them.
            Columns.AddColumn(CookieColumn);
            Columns.AddColumn(ParentIdColumn);
            Columns.AddColumn(ServiceIdColumn);
            Columns.AddColumn(ServiceNameColumn);
            Columns.AddColumn(OriginalOperationIdColumn);

            // Step-run link declared with CascadeDelete, so operation rows are tied to their
            // step-run row on deletion.
            ForeignKeys.Add(new TableForeignKey(WorkflowStepRunIdColumn, workflowStepRunsTable.TableName, WorkflowStepRunsTable.RunIdColumn, OnDeleteActions.CascadeDelete));

            // Self-reference from parentId to id in this table's own TableName, also with
            // CascadeDelete, tying child operation rows to their parent operation row.
            ForeignKeys.Add(new TableForeignKey(ParentIdColumn, TableName, IdColumn, OnDeleteActions.CascadeDelete));

            // Second self-reference, from originalOperationId to id, built the same way as the
            // parentId key.
            ForeignKeys.Add(new TableForeignKey(OriginalOperationIdColumn, TableName, IdColumn, OnDeleteActions.CascadeDelete));
        }
    }

    /// <summary>
    /// Stores mapping-operation rows, each linked both to a workflow step run and to a mapping run
    /// through cascading foreign keys.
    /// </summary>
    internal class MappingOperationsTable : StorageTable
    {
        public static readonly TableColumn IdColumn = new TableColumn(
            "id",
            "bigint identity(1,1) primary key",
            SqlDbType.BigInt, true);
        /// <summary>
        /// Both link columns are bigint without a not null clause, and each is backed by a foreign
        /// key declared in the constructor.
        /// </summary>
        public static readonly TableColumn WorkflowStepRunIdColumn = new TableColumn(
            "workflowStepRunId",
            "bigint",
            SqlDbType.BigInt);
        public static readonly TableColumn MappingRunIdColumn = new TableColumn(
            "mappingRunId",
            "bigint",
            SqlDbType.BigInt);
        /// <summary>
        /// Here the source and target objects are required xml, unlike the object columns of
        /// OperationsTable, which have no not null clause.
        /// </summary>
        public static readonly TableColumn SourceObjectColumn = new TableColumn(
            "sourceObject",
            "xml not null",
            SqlDbType.Xml);
        public static readonly TableColumn TargetObjectColumn = new TableColumn(
            "targetObject",
            "xml not null",
            SqlDbType.Xml);
        /// <summary>
        /// Mapping kind is a required tinyint, stored beside a required datetime time column.
        /// </summary>
        public static readonly TableColumn MappingTypeColumn = new TableColumn(
            "mappingType",
            "tinyint not null",
            SqlDbType.TinyInt);
        public static readonly TableColumn TimeColumn = new TableColumn(
            "time",
            "datetime not null",
            SqlDbType.DateTime);

        /// <summary>
        /// Takes both parent tables because it declares a foreign key to each; MappingRunsTable is
        /// declared further down in this file but has to be constructed before this table.
        /// </summary>
        public MappingOperationsTable(WorkflowStepRunsTable workflowStepRunsTable, MappingRunsTable mappingRunsTable)
            : base("sh_mappingOperations")
        {
            Columns.AddColumn(IdColumn);
            Columns.AddColumn(WorkflowStepRunIdColumn);
            Columns.AddColumn(MappingRunIdColumn);
            Columns.AddColumn(SourceObjectColumn);
            Columns.AddColumn(TargetObjectColumn);
            Columns.AddColumn(MappingTypeColumn);
            Columns.AddColumn(TimeColumn);

            // Cascading link to the step run; the next key does the same for the mapping run
            // through MappingRunsTable.RunIdColumn.
            ForeignKeys.Add(new TableForeignKey(WorkflowStepRunIdColumn, workflowStepRunsTable.TableName, WorkflowStepRunsTable.RunIdColumn, OnDeleteActions.CascadeDelete));
            ForeignKeys.Add(new TableForeignKey(MappingRunIdColumn, mappingRunsTable.TableName, MappingRunsTable.RunIdColumn, OnDeleteActions.CascadeDelete));
        }
    }

    /// <summary>
    /// Stores per-attribute entries for an operation, each row tied to one row of the operations
    /// table through the required operationId.
    /// </summary>
    internal class ReferenceOperationsTable : StorageTable
    {
        public static readonly TableColumn IdColumn = new TableColumn(
            "id",
            "bigint identity(1,1) primary key",
            SqlDbType.BigInt, true);
        public static readonly TableColumn OperationIdColumn = new TableColumn(
            "operationId",
            "bigint not null",
            SqlDbType.BigInt);
        public static readonly TableColumn IsBackSyncColumn = new TableColumn(
            "isBackSync",
            "bit",
            SqlDbType.Bit);
        /// <summary>
        /// The C# field is ReferenceAttributeNameColumn but the SQL column is named attrName, so
        /// SQL text has to use attrName; values are required and capped at 1024 characters.
        /// </summary>
        public static readonly TableColumn ReferenceAttributeNameColumn = new TableColumn(
            "attrName",
            "nvarchar(1024) not null",
            SqlDbType.NVarChar);
        public static readonly TableColumn OperationColumn = new TableColumn(
            "operation",
            "tinyint not null",
            SqlDbType.TinyInt);
        /// <summary>
        /// systemEntry is required xml while replacedSystemEntry is explicitly declared null, so
        /// only the first has to be present on insert.
        /// </summary>
        public static readonly TableColumn SystemEntryColumn = new TableColumn(
            "systemEntry",
            "xml not null",
            SqlDbType.Xml);
        public static readonly TableColumn ReplacedSystemEntryColumn = new TableColumn(
            "replacedSystemEntry",
            "xml null",
            SqlDbType.Xml);

        /// <summary>
        /// Needs the OperationsTable instance for its foreign key, so it can only be built after
        /// the operations table, which makes it the last table in the construction chain.
        /// </summary>
        public ReferenceOperationsTable(OperationsTable operationsTable)
            : base("sh_referenceOperations")
        {
            Columns.AddColumn(IdColumn);
            Columns.AddColumn(OperationIdColumn);
            Columns.AddColumn(IsBackSyncColumn);
            Columns.AddColumn(ReferenceAttributeNameColumn);
            Columns.AddColumn(OperationColumn);
            Columns.AddColumn(SystemEntryColumn);
            Columns.AddColumn(ReplacedSystemEntryColumn);

            // Cascading link from operationId to id of the operations table.
            ForeignKeys.Add(new TableForeignKey(OperationIdColumn, operationsTable.TableName, OperationsTable.IdColumn, OnDeleteActions.CascadeDelete));
        }
    }

    //mapping runs
    internal class MappingRunsTable : StorageTable
    {
        /// <summary>
        /// Identity primary key of a mapping run, referenced by mappingRunId in
        /// MappingOperationsTable.
        /// </summary>
        public static readonly TableColumn RunIdColumn = new TableColumn(
            "runId",
            "bigint identity(1,1) primary key",
            SqlDbType.BigInt, true);
        public static readonly TableColumn ServiceIdColumn = new TableColumn(
            "serviceId",
            "uniqueidentifier not null",
            SqlDbType.UniqueIdentifier);
        public static readonly TableColumn ServiceNameColumn = new TableColumn(
            "serviceName",
            "nvarchar(1024)",
            SqlDbType.NVarChar);
        public static readonly TableColumn IsUnmappingRunColumn = new TableColumn(
            "isUnmappingRun",
            "bit",
            SqlDbType.Bit);
        public static readonly TableColumn LinkedConnectionsPairIdColumn = new TableColumn(
            "linkedConnectionsPairId",
            "uniqueidentifier not null",
            SqlDbType.UniqueIdentifier);
        public static readonly TableColumn LinkedObjectTypesPairIdColumn = new TableColumn(
            "linkedObjectTypesPairId",
            "uniqueidentifier not null",
            SqlDbType.UniqueIdentifier);
        /// <summary>
        /// Step runs name a source and a target, but mapping runs keep the two sides as connection1
        /// and connection2 and as objectType1 and objectType2, all declared not null.
        /// </summary>
        public static readonly TableColumn Connection1IdColumn = new TableColumn(
            "connection1Id",
            "uniqueidentifier not null",
            SqlDbType.UniqueIdentifier);
        public static readonly TableColumn Connection2IdColumn = new TableColumn(
            "connection2Id",
            "uniqueidentifier not null",
            SqlDbType.UniqueIdentifier);
        public static readonly TableColumn Connection1NameColumn = new TableColumn(
            "connection1Name",
            "nvarchar(1024) not null",
            SqlDbType.NVarChar);
        public static readonly TableColumn Connection2NameColumn = new TableColumn(
            "connection2Name",
            "nvarchar(1024) not null",
            SqlDbType.NVarChar);
        public static readonly TableColumn ObjectType1Column = new TableColumn(
            "objectType1",
            "nvarchar(1024) not null",
            SqlDbType.NVarChar);
        public static readonly TableColumn ObjectType2Column = new TableColumn(
            "objectType2",
            "nvarchar(1024) not null",
            SqlDbType.NVarChar);
        /// <summary>
        /// runConfiguration, the time columns, isScheduled, errorMessage and counters repeat the
        /// definitions used by the workflow-run and step-run tables.
        /// </summary>
        public static readonly TableColumn RunConfigurationColumn = new TableColumn(
            "runConfiguration",
            "xml",
            SqlDbType.Xml);
        public static readonly TableColumn StartTimeColumn = new TableColumn(
            "startTime",
            "datetime",
            SqlDbType.DateTime);
        public static readonly TableColumn EndTimeColumn = new TableColumn(
            "endTime",
            "datetime",
            SqlDbType.DateTime);
        public static readonly TableColumn IsScheduledColumn = new TableColumn(
            "isScheduled",
            "bit",
            SqlDbType.Bit);
        public static readonly TableColumn ErrorMessageColumn = new TableColumn(
            "errorMessage",
            "nvarchar(1024)",
            SqlDbType.NVarChar);
        public static readonly TableColumn CountersColumn = new TableColumn(
            "counters",
            "xml",
            SqlDbType.Xml);


        /// <summary>
        /// Takes no other table and declares no foreign key, so like WorkflowRunsTable it can be
        /// built first; MappingOperationsTable needs this instance for its mappingRunId key.
        /// </summary>
        public MappingRunsTable()
            : base("sh_mappingRuns")
        {
            Columns.AddColumn(RunIdColumn);
            Columns.AddColumn(ServiceIdColumn);
            Columns.AddColumn(ServiceNameColumn);
            Columns.AddColumn(IsUnmappingRunColumn);
            Columns.AddColumn(LinkedConnectionsPairIdColumn);
            Columns.AddColumn(LinkedObjectTypesPairIdColumn);
            Columns.AddColumn(Connection1IdColumn);            
            Columns.AddColumn(Connection2IdColumn);
            Columns.AddColumn(Connection1NameColumn);
            Columns.AddColumn(Connection2NameColumn);
            Columns.AddColumn(ObjectType1Column);
            Columns.AddColumn(ObjectType2Column);
            Columns.AddColumn(RunConfigurationColumn);
            Columns.AddColumn(StartTimeColumn);
            Columns.AddColumn(EndTimeColumn);
            Columns.AddColumn(IsScheduledColumn);
            Columns.AddColumn(ErrorMessageColumn);
            Columns.AddColumn(CountersColumn);
        }
    }
}
