/*
 * Describes the fixed-name mappingExecutionStorages table, whose rows pair a non-null bigint run
 * id with a non-null XML run configuration.
 */
using System.Data;
using JalneBex.QcProjects.Tables;

namespace JalneBex.ExecutionStorage
{
	internal class MappingExecutionStoragesTable : StorageTable
	{
		public static readonly TableColumn RunIdColumn = new TableColumn("runId", "bigint not null", SqlDbType.BigInt);
		public static readonly TableColumn RunConfigurationColumn = new TableColumn("runConfiguration", "xml not null", SqlDbType.Xml);

		public MappingExecutionStoragesTable()
			: base("mappingExecutionStorages")
		{
			Columns.AddColumn(RunIdColumn);
			Columns.AddColumn(RunConfigurationColumn);
		}
	}
}
