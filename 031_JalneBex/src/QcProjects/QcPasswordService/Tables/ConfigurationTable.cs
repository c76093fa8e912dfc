/*
 * Defines the ps_Configuration table with two columns, a non-null uniqueidentifier rule id and a
 * non-null XML rule body, which the rule converters write and read.
 */
namespace JalneBex.QcProjects.QcPasswordService.Tables
{
    using System.Data;
    using JalneBex.QcProjects.Tables;

    internal class ConfigurationTable : StorageTable
    {
        public static TableColumn RuleIdColumn = new TableColumn("ruleId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        public static TableColumn RuleColumn = new TableColumn("rule", "xml not null", SqlDbType.Xml);

        public ConfigurationTable()
            : base("ps_Configuration")
        {
            Columns.AddColumn(RuleIdColumn);
            Columns.AddColumn(RuleColumn);
        }
    }
}
