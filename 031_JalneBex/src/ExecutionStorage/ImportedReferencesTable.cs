/*
 * Describes the SQL table that holds imported references for one side of a run. A mapping run gets
 * a table named from its run id, and a workflow step gets one named from its workflow run id and
 * step run id. A side-specific suffix gives the source and target sides separate tables. Each row
 * links a root object and one of its reference attribute names to a referenced object id, its type
 * and its system entry as xml. A composite index on root object id and attribute name serves
 * lookups by that pair.
 */
using System.Data;
using JalneBex.Common.Collections;
using JalneBex.QcProjects.Tables;

namespace JalneBex.ExecutionStorage
{
    /// <summary>
    /// Stores imported references for the execution storage
    /// </summary>
    internal class ImportedReferencesTable : StorageTable
    {
        /// <summary>
        /// The two suffixes are the only thing that keeps a run's source and target reference
        /// tables apart, so they must stay different.
        /// </summary>
        const string sourceTableSuffix = "sourceReferences";
        const string targetTableSuffix = "targetReferences";

        public static readonly TableColumn IdColumn = new TableColumn("id", "int identity(1,1) primary key", SqlDbType.Int, true);
        public static readonly TableColumn RootObjectIdColumn = new TableColumn("rootObjectId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        public static readonly TableColumn ReferenceAttributeNameColumn = new TableColumn("attrName", "nvarchar(256) not null", SqlDbType.NVarChar);
        public static readonly TableColumn ObjectIdColumn = new TableColumn("objectId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        public static readonly TableColumn ObjectTypeColumn = new TableColumn("objectType", "nvarchar(256) not null", SqlDbType.NVarChar);
        public static readonly TableColumn SystemEntryColumn = new TableColumn("systemEntry", "xml not null", SqlDbType.Xml);

        public ImportedReferencesTable(long mappingRunId, bool isSourceSide)
            : this(TableUtils.GetTableName(mappingRunId, isSourceSide ? sourceTableSuffix : targetTableSuffix)) {
        }

        public ImportedReferencesTable(long workflowRunId, long stepRunId, bool isSourceSide)
            : this(TableUtils.GetTableName(workflowRunId, stepRunId, isSourceSide ? sourceTableSuffix : targetTableSuffix)) {
        }

        public ImportedReferencesTable(string tableName)
            : base(tableName) {
            Columns.AddColumn(IdColumn);
            Columns.AddColumn(RootObjectIdColumn);
            Columns.AddColumn(ReferenceAttributeNameColumn);
            Columns.AddColumn(ObjectIdColumn);
            Columns.AddColumn(ObjectTypeColumn);
            Columns.AddColumn(SystemEntryColumn);
            // The index columns are added root object id first and attribute name second, which
            // fixes their order in the index.
            var rootObjectIdAttrNameColumns = new TableColumnCollection();
            rootObjectIdAttrNameColumns.Add(RootObjectIdColumn);
            rootObjectIdAttrNameColumns.Add(ReferenceAttributeNameColumn);
            Indexes.Add(new TableIndex("rootObjectIdAttrNameIdx", rootObjectIdAttrNameColumns));
        }
    }
}
