/*
 * Describes a per-step table for reference attribute operations. Each row links an operation id
 * and an attribute name to a tinyint operation code and a system entry as xml.
 * OperationsConverter.GetReferenceConveter produces these rows.
 */
using System.Data;
using JalneBex.QcProjects.Tables;

namespace JalneBex.ExecutionStorage {
	
	internal class OperationReferencesTable : StorageTable {
		public OperationReferencesTable(long workflowRunId, long stepRunId)
			: base(TableUtils.GetTableName(workflowRunId, stepRunId, "referenceOperations")) {
			Columns.AddColumn(OperationIdColumn);
			Columns.AddColumn(ReferenceAttributeNameColumn);
			Columns.AddColumn(OperationColumn);
			Columns.AddColumn(SystemEntryColumn);
			// The index is on the operation id alone, so it serves lookups of all reference rows
			// that belong to one operation.
			Indexes.Add(new TableIndex("operationIdIdx", OperationIdColumn));
		}

		public static readonly TableColumn OperationIdColumn = new TableColumn("operationId", "int", SqlDbType.Int);
		public static readonly TableColumn ReferenceAttributeNameColumn = new TableColumn("attrName", "nvarchar(256) not null", SqlDbType.NVarChar);
		public static readonly TableColumn OperationColumn = new TableColumn("operation", "tinyint not null", SqlDbType.TinyInt);
		public static readonly TableColumn SystemEntryColumn = new TableColumn("systemEntry", "xml not null", SqlDbType.Xml);
	}
}
