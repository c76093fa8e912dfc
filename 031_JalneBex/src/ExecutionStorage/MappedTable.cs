/*
 * Describes the table of mapped source/target object id pairs. Each row also holds a mapping type
 * as a tinyint and an already-mapped flag. The table is named either per mapping run or per
 * workflow step run, with the shared "mapped" suffix.
 */
using System.Data;
using JalneBex.QcProjects.Tables;

namespace JalneBex.ExecutionStorage {
	/// <summary>
	/// Stores mapped links for mapping runs, mapping steps or workflow run mapping preview
	/// </summary>
	internal class MappedTable : StorageTable {
		const string tableSuffix = "mapped";

		public static readonly TableColumn SourceIdColumn = new TableColumn("sourceId", "int", SqlDbType.Int);
		public static readonly TableColumn TargetIdColumn = new TableColumn("targetId", "int", SqlDbType.Int);
		public static readonly TableColumn MappingTypeColumn = new TableColumn("mappingType", "tinyint", SqlDbType.TinyInt);
		public static readonly TableColumn IsAlreadyMappedColumn = new TableColumn("isAlreadyMapped", "bit", SqlDbType.Bit);

		/// <summary>
		/// Uses the single-run naming scheme. The next constructor builds the name from both the
		/// workflow run id and the step run id.
		/// </summary>
		public MappedTable(long mappingRunId)
			: this(TableUtils.GetTableName(mappingRunId, tableSuffix)) {
		}

		public MappedTable(long workflowRunId, long stepRunId)
			: this(TableUtils.GetTableName(workflowRunId, stepRunId, tableSuffix)) {
		}

		private MappedTable(string tableName)
			: base(tableName) {
			Columns.AddColumn(SourceIdColumn);
			Columns.AddColumn(TargetIdColumn);
			Columns.AddColumn(MappingTypeColumn);
			Columns.AddColumn(IsAlreadyMappedColumn);
		}
	}
}
