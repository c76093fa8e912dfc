/*
 * Describes the per-step table of operations, named with the "operations" suffix. Each row holds
 * an operation id, the source and target object ids and the request as xml, as filled by
 * OperationsConverter.GetConveter.
 */
using System.Data;
using JalneBex.QcProjects.Tables;

namespace JalneBex.ExecutionStorage {

	internal class OperationsTable : StorageTable {

		public static readonly TableColumn IdColumn = new TableColumn("id", "int", SqlDbType.Int);
		public static readonly TableColumn SourceIdColumn = new TableColumn("sourceId", "int", SqlDbType.Int);
		public static readonly TableColumn TargetIdColumn = new TableColumn("targetId", "int", SqlDbType.Int);
		public static readonly TableColumn RequestColumn = new TableColumn("request", "xml", SqlDbType.Xml);

		public OperationsTable(long workflowRunId, long stepRunId)
			: base(TableUtils.GetTableName(workflowRunId, stepRunId, "operations")) {
			Columns.AddColumn(IdColumn);
			Columns.AddColumn(SourceIdColumn);
			Columns.AddColumn(TargetIdColumn);
			Columns.AddColumn(RequestColumn);
		}
	}
}
