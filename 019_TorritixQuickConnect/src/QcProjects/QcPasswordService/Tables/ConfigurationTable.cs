/*
 * Defines the ps_Configuration table, where each row holds one password synchronization rule: its
 * rule id plus the whole rule serialized as XML, which is the only column the read converter in
 * TableConverters uses to rebuild the rule.
 */
using System.Data;

using Torritix.QuickConnect.QcProjects.Tables;

namespace Torritix.QuickConnect.QcProjects.QcPasswordService.Tables
{
    /// <summary>
    /// Definition of the table with registered synchronization rules
    /// </summary>
    internal class ConfigurationTable : StorageTable
    {
        /// <summary>
        /// Identity(1,1) makes the database number rows 1, 2, 3 and so on, so the rule converter
        /// never sets it.
        /// </summary>
        public static readonly TableColumn IdColumn = new TableColumn(
            "id",
            "bigint identity(1,1) primary key",
            SqlDbType.BigInt,
            true);

        public static TableColumn RuleIdColumn = new TableColumn(
            "ruleId",
            "uniqueidentifier not null",
            SqlDbType.UniqueIdentifier);

        public static TableColumn RuleColumn = new TableColumn(
            "rule",
            "xml not null",
            SqlDbType.Xml);

        /// <summary>
        /// Initialize instance of the class
        /// </summary>
        public ConfigurationTable() :
            base("ps_Configuration")
        {
            Columns.AddColumn(IdColumn);
            Columns.AddColumn(RuleIdColumn);
            Columns.AddColumn(RuleColumn);
        }
    }
}
