/*
 * Declares the per-run storage tables. Each table's constructor builds a name through TableUtils,
 * adds its columns in a fixed order, and may add a primary-key constraint or indexes. A workflow
 * step's tables are named workflowRunId_stepRunId_suffix, so workflow run 12 and step run 3 give
 * "12_3_operations". Mapping-run overloads use mappingRunId_suffix instead. The column definitions
 * are static readonly, so every instance of a table class shares the same TableColumn objects.
 */
using System.Data;
using Torritix.QuickConnect.QcProjects.Tables;

namespace Torritix.QuickConnect.ExecutionStorage
{
    class OperationsTable : StorageTable
    {
        /// <summary>
        /// The key here is a plain int, not an identity column. The id value must therefore be
        /// supplied on insert.
        /// </summary>
        public static readonly TableColumn IdColumn =
            new TableColumn("id", "int", SqlDbType.Int);

        public static readonly TableColumn SourceIdColumn =
            new TableColumn("sourceId", "int", SqlDbType.Int);

        public static readonly TableColumn TargetIdColumn =
            new TableColumn("targetId", "int", SqlDbType.Int);

        public static readonly TableColumn RequestColumn =
            new TableColumn("request", "xml", SqlDbType.Xml);

        public static readonly TableColumn BackSyncRequestColumn = 
            new TableColumn("backSyncRequest", "xml", SqlDbType.Xml);

        /// <summary>
        /// Columns are added in declaration order.
        /// </summary>
        public OperationsTable(long workflowRunId, long stepRunId)
            : base(TableUtils.GetTableName(workflowRunId, stepRunId, "operations"))
        {
            Columns.AddColumn(IdColumn);
            Columns.AddColumn(SourceIdColumn);
            Columns.AddColumn(TargetIdColumn);
            Columns.AddColumn(RequestColumn);
            Columns.AddColumn(BackSyncRequestColumn);
            // Builds the constraint name by prefixing PK_ to TableName. Each run's operations
            // table therefore gets its own constraint name, e.g. PK_12_3_operations.
            SetPrimaryKeyConstraint(string.Format("PK_{0}", TableName), IdColumn);
        }
    }

    class OperationReferencesTable : StorageTable
    {
        /// <summary>
        /// Identity and primary key are declared inline in the type text. AutoGenerate is true,
        /// marking the value as database-generated rather than supplied.
        /// </summary>
        public static readonly TableColumn IdColumn =
            new TableColumn("id", "bigint identity(1,1) primary key", SqlDbType.BigInt, true);

        public static readonly TableColumn OperationIdColumn =
            new TableColumn("operationId", "int", SqlDbType.Int);

        public static readonly TableColumn IsBackSyncColumn =
            new TableColumn("isBackSync", "bit", SqlDbType.Bit);

        /// <summary>
        /// Nullability is carried in the Type string. "not null" here and "null" on
        /// replacedSystemEntry are part of the declaration text.
        /// </summary>
        public static readonly TableColumn ReferenceAttributeNameColumn =
            new TableColumn("attrName", "nvarchar(256) not null", SqlDbType.NVarChar);

        public static readonly TableColumn OperationColumn =
            new TableColumn("operation", "tinyint not null", SqlDbType.TinyInt);

        public static readonly TableColumn SystemEntryColumn =
            new TableColumn("systemEntry", "xml not null", SqlDbType.Xml);

        public static readonly TableColumn ReplacedSystemEntryColumn =
            new TableColumn("replacedSystemEntry", "xml null", SqlDbType.Xml);

        public OperationReferencesTable(long workflowRunId, long stepRunId)
            : base(TableUtils.GetTableName(workflowRunId, stepRunId, "referenceOperations"))
        {
            Columns.AddColumn(IdColumn);
            Columns.AddColumn(OperationIdColumn);
            Columns.AddColumn(IsBackSyncColumn);
            Columns.AddColumn(ReferenceAttributeNameColumn);
            Columns.AddColumn(OperationColumn);
            Columns.AddColumn(SystemEntryColumn);
            Columns.AddColumn(ReplacedSystemEntryColumn);
            // Adds a single-column index on operationId to this table.
            Indexes.Add(new TableIndex("operationIdIdx", OperationIdColumn));
        }
    }

    class LoadedReferencesTable : StorageTable
    {
        /// <summary>
        /// The type text makes objectId the table's primary key inline, so no separate
        /// SetPrimaryKeyConstraint call is made.
        /// </summary>
        public static readonly TableColumn ObjectIdColumn =
            new TableColumn("objectId", "uniqueidentifier primary key", SqlDbType.UniqueIdentifier);

        public static readonly TableColumn LoadedRefAttrsColumn =
            new TableColumn("loadedRefAttrs", "xml", SqlDbType.Xml);

        /// <summary>
        /// Source and target data go to separate tables. The side flag passed to the constructors
        /// picks one of these suffixes.
        /// </summary>
        private const string sourceTableSuffix = "sourceLoadedReferences";
        private const string targetTableSuffix = "targetLoadedReferences";

        /// <summary>
        /// Uses the mapping-run naming form. For example, mappingRunId 7 on the target side gives
        /// "7_targetLoadedReferences".
        /// </summary>
        public LoadedReferencesTable(long mappingRunId, bool isSourceSide)
            : this(TableUtils.GetTableName(mappingRunId,
                                          isSourceSide ? sourceTableSuffix : targetTableSuffix))
        {
        }

        public LoadedReferencesTable(long workflowRunId, long stepRunId, bool isSourceSide)
            : this(TableUtils.GetTableName(workflowRunId, stepRunId,
                                          isSourceSide ? sourceTableSuffix : targetTableSuffix))
        {
        }

        /// <summary>
        /// Both naming constructors chain here, so the columns are added once, whichever name form
        /// was used.
        /// </summary>
        public LoadedReferencesTable(string tableName)
            : base(tableName)
        {
            Columns.AddColumn(ObjectIdColumn);
            Columns.AddColumn(LoadedRefAttrsColumn);
        }
    }

    class ImportedReferencesTable : StorageTable
    {
        public static readonly TableColumn IdColumn =
            new TableColumn("id", "int identity(1,1) primary key", SqlDbType.Int, true);

        public static readonly TableColumn RootObjectIdColumn = 
            new TableColumn("rootObjectId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);

        public static readonly TableColumn ReferenceAttributeNameColumn =
            new TableColumn("attrName", "nvarchar(256) not null", SqlDbType.NVarChar);

        public static readonly TableColumn ObjectIdColumn =
            new TableColumn("objectId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);

        public static readonly TableColumn ObjectTypeColumn =
            new TableColumn("objectType", "nvarchar(256) not null", SqlDbType.NVarChar);

        public static readonly TableColumn SystemEntryColumn =
            new TableColumn("systemEntry", "xml not null", SqlDbType.Xml);

        private const string sourceTableSuffix = "sourceReferences";
        private const string targetTableSuffix = "targetReferences";

        /// <summary>
        /// Mapping-run naming. For example, mappingRunId 7 on the source side gives
        /// "7_sourceReferences".
        /// </summary>
        public ImportedReferencesTable(long mappingRunId, bool isSourceSide)
            : this(TableUtils.GetTableName(mappingRunId,
                                          isSourceSide ? sourceTableSuffix : targetTableSuffix))
        {
        }

        public ImportedReferencesTable(long workflowRunId, long stepRunId, bool isSourceSide)
            : this(TableUtils.GetTableName(workflowRunId, stepRunId,
                                          isSourceSide ? sourceTableSuffix : targetTableSuffix))
        {
        }

        /// <summary>
        /// Both naming constructors end here, so the columns and the index are defined in one
        /// place.
        /// </summary>
        public ImportedReferencesTable(string tableName)
            : base(tableName)
        {
            Columns.AddColumn(IdColumn);
            Columns.AddColumn(RootObjectIdColumn);
            Columns.AddColumn(ReferenceAttributeNameColumn);
            Columns.AddColumn(ObjectIdColumn);
            Columns.AddColumn(ObjectTypeColumn);
            Columns.AddColumn(SystemEntryColumn);

            // The composite index needs its own collection. These column objects are the same
            // static instances already added to Columns above.
            var indexColumns = new TableColumnCollection();
            indexColumns.Add(RootObjectIdColumn);
            indexColumns.Add(ReferenceAttributeNameColumn);
            Indexes.Add(new TableIndex("rootObjectIdAttrNameIdx", indexColumns));
        }
    }
}
