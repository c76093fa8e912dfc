/*
 * Describes the per-run table of mapping results, where each row pairs a source object id with a
 * target object id, a mapping type and an already-mapped flag under a generated id. Both public
 * constructors only derive a table name and pass it to the private one, which registers the five
 * columns.
 */
using System.Data;
using Torritix.QuickConnect.QcProjects.Tables;

namespace Torritix.QuickConnect.ExecutionStorage
{
    internal class MappedTable : StorageTable
    {
        private const string tableSuffix = "mapped";

        /// <summary>
        /// The table name is built from the mapping run id plus the "mapped" suffix.
        /// </summary>
        public MappedTable(long mappingRunId) :
            this(TableUtils.GetTableName(mappingRunId, tableSuffix))
        {}

        public MappedTable(long workflowRunId, long stepRunId):
            this(TableUtils.GetTableName(workflowRunId, stepRunId, tableSuffix))
        {
            
        }

        /// <summary>
        /// Columns are registered in this fixed order: id, source, target, type, flag.
        /// </summary>
        private MappedTable(string tableName) :
                base(tableName)
        {
            Columns.AddColumn(IdColumn);
            Columns.AddColumn(SourceIdColumn);
            Columns.AddColumn(TargetIdColumn);
            Columns.AddColumn(MappingTypeColumn);
            Columns.AddColumn(IsAlreadyMappedColumn);
        }

        /// <summary>
        /// identity(1,1) lets the database number rows 1, 2, 3 and so on as they are inserted.
        /// </summary>
        public static readonly TableColumn IdColumn = new TableColumn("id", "bigint identity(1,1) primary key", SqlDbType.BigInt, true);
        public static readonly TableColumn SourceIdColumn = new TableColumn("sourceId", "int", SqlDbType.Int);
        public static readonly TableColumn TargetIdColumn = new TableColumn("targetId", "int", SqlDbType.Int);
        public static readonly TableColumn MappingTypeColumn = new TableColumn("mappingType", "tinyint", SqlDbType.TinyInt);
        public static readonly TableColumn IsAlreadyMappedColumn = new TableColumn("isAlreadyMapped", "bit", SqlDbType.Bit);
    }
}
