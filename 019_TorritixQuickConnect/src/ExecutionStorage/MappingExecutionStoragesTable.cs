using System.Data;
using Torritix.QuickConnect.QcProjects.Tables;

namespace Torritix.QuickConnect.ExecutionStorage
{
  internal class MappingExecutionStoragesTable : StorageTable
  {
    public static readonly TableColumn RunIdColumn = new TableColumn("runId", "bigint not null", SqlDbType.BigInt);
    public static readonly TableColumn RunConfigurationColumn = new TableColumn("runConfiguration", "xml not null", SqlDbType.Xml);

    /// <example>
    /// For my sql: ALTER TABLE [table-name] ADD CONSTRAINT [constraint-name] PRIMARY KEY
    /// For ms sql: ALTER TABLE [table-name] ADD CONSTRAINT [constraint-name] PRIMARY KEY NONCLUSTERED
    /// </example>
    public MappingExecutionStoragesTable() : base("mappingExecutionStorages")
    {
      Columns.AddColumn(RunIdColumn);
      Columns.AddColumn(RunConfigurationColumn);

      // Run id is the key, so each run has at most one stored configuration.
      SetPrimaryKeyConstraint(string.Format("PK_{0}", TableName), RunIdColumn);
    }
  }
}
