using System.Data;
using JalneBex.QcProjects.Tables;

namespace JalneBex.ExecutionStorage
{
    /// <summary>
    /// Stores ids of mapped objects, that should be removed from mapping bookmark table after the migration is complete
    /// </summary>
    internal class ClearMappingTable : StorageTable
    {
        const string tableSuffix = "clearMapping";

        /// <summary>
        /// Holds pairs of source and target ids. Both columns are nullable.
        /// </summary>
        public static readonly TableColumn SourceIdColumn = new TableColumn("sourceId", "int", SqlDbType.Int);
        public static readonly TableColumn TargetIdColumn = new TableColumn("targetId", "int", SqlDbType.Int);

        /// <summary>
        /// Only a mapping-run constructor exists, so this table is always named from one run id.
        /// </summary>
        public ClearMappingTable(long mappingRunId)
            : this(TableUtils.GetTableName(mappingRunId, tableSuffix)) {
        }

        private ClearMappingTable(string tableName)
            : base(tableName) {
            Columns.AddColumn(SourceIdColumn);
            Columns.AddColumn(TargetIdColumn);
        }
    }
}
