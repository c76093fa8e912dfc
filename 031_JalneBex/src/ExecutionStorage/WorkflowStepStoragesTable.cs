/*
 * Describes a single table with a fixed name, shared across runs rather than created per run. Each
 * row pairs a workflow run id and a step run id with that step's run configuration as xml. All
 * three columns are not null.
 */
using System.Data;
using JalneBex.QcProjects.Tables;

namespace JalneBex.ExecutionStorage {
	class WorkflowStepStoragesTable : StorageTable {
		public WorkflowStepStoragesTable()
			: base("workflowStepStorages") {
			Columns.AddColumn(WorkflowRunIdColumn);
			Columns.AddColumn(StepRunIdColumn);
			Columns.AddColumn(RunConfigurationColumn);
		}

		public static readonly TableColumn WorkflowRunIdColumn = new TableColumn("workflowRunId", "bigint not null",
		                                                                         SqlDbType.BigInt);
		public static readonly TableColumn StepRunIdColumn = new TableColumn("stepRunId", "bigint not null",
		                                                                     SqlDbType.BigInt);
		public static readonly TableColumn RunConfigurationColumn = new TableColumn("runConfiguration", "xml not null",
		                                                                            SqlDbType.Xml);
	}
}
