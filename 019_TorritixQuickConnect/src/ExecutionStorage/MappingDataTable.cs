/*
 * Defines the per-run table that stores mapping data blanks. Each row holds a system entry id and
 * a side, followed by a group of condition columns and a filtered-flag column for each configured
 * mapping rule. The column set therefore depends on the rule collection passed in. MappingColumns
 * exposes those groups in rule order, so a converter can fill a row to match.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Torritix.QuickConnect.QcProjects.Tables;

namespace Torritix.QuickConnect.ExecutionStorage
{
    /// <summary>
    /// Represents container of MappingExecutionStorage for rules-conditions pair (column)
    /// <para>Implementaion of extention to MappingExecutionStorage</para>
    /// <para>May be none of operations</para>
    /// </summary>
    internal class MappingDataTable : StorageTable
    {
        public static readonly TableColumn IdColumn = new TableColumn("id", "int", SqlDbType.Int);
        public static readonly TableColumn SideColumn = new TableColumn("side", "bit", SqlDbType.Bit);

        private const string tableSuffix = "mappingData";

        public MappingDataTable(long mappingRunId, ServiceModel.MappingRuleCollection mappingRules) :
            this(TableUtils.GetTableName(mappingRunId, tableSuffix), mappingRules)
        { }

        public MappingDataTable(long workflowRunId, long stepRunId, ServiceModel.MappingRuleCollection mappingRules)
            : this(TableUtils.GetTableName(workflowRunId, stepRunId, tableSuffix), mappingRules)
        {}

        private MappingDataTable(string tableName, ServiceModel.MappingRuleCollection mappingRules)
                : base(tableName)
        {
            Columns.AddColumn(IdColumn);
            Columns.AddColumn(SideColumn);
            // The key spans id and side, so a system entry can appear once as source and once as
            // target, but not twice on the same side.
            SetPrimaryKeyConstraint(string.Format("PK_{0}", TableName), new[] {IdColumn, SideColumn});
            foreach (ServiceModel.MappingRule item in mappingRules)
            {
                // Each rule adds its own condition columns, with its IsFiltered column placed
                // directly after them.
                MappingRuleColumns ruleCollumn = new MappingRuleColumns(item);
                mappingColumns.Add(ruleCollumn);
                Columns.AddRange(ruleCollumn);
                Columns.Add(ruleCollumn.IsFilteredColumn);  
            }
        }

        /// <summary>
        /// The field initializer runs before the constructor body, so this list already exists when
        /// the loop above adds to it.
        /// </summary>
        private readonly IList<MappingRuleColumns> mappingColumns = new List<MappingRuleColumns>();

        public IList<MappingRuleColumns> MappingColumns
        {
            get { return mappingColumns; }
        }
    }

    internal class MappingRuleFilteredColumn : TableColumn
    {
        public readonly Guid MappingRuleId;
        public MappingRuleFilteredColumn(Guid mappingRuleId)
            : base(ColumnName(mappingRuleId), "bit", SqlDbType.Bit)
        {
            MappingRuleId = mappingRuleId;
        }

        /// <summary>
        /// Format "N" writes the Guid as 32 hex digits without hyphens, so the name is always 12 +
        /// 32 + 11 = 55 characters.
        /// </summary>
        private static String ColumnName(Guid mappingRuleId)
        {
            return "mappingRule_" + mappingRuleId.ToString("N") + "_IsFiltered";
        }

    }
}
