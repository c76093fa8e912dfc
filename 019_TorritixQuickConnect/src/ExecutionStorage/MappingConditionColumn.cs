using System;
using System.Data;
using Torritix.QuickConnect.QcProjects.Tables;
using Torritix.QuickConnect.ServiceModel;

namespace Torritix.QuickConnect.ExecutionStorage
{
    /// <summary>
    /// Defines a column for a table that will store the determination value
    /// for a particular MappingCondition during mapping execution
    /// </summary>
    class MappingConditionColumn : TableColumn
    {
        public readonly Guid MappingRuleId;
        public readonly Guid MappingConditionId;

        /// <summary>
        /// Values are capped at nvarchar(900).
        /// </summary>
        public MappingConditionColumn(Guid mappingRuleId, Guid mappingConditionId)
            : base(ColumnName(mappingRuleId, mappingConditionId),
            "nvarchar(900)",
            SqlDbType.NVarChar)
        {
            this.MappingRuleId = mappingRuleId;
            this.MappingConditionId = mappingConditionId;
        }

        /// <summary>
        /// Format "N" writes 32 hex digits with no hyphens. The name is "mappingRule_" plus 32
        /// digits, "_" and 32 more, 78 characters in all. It stays unique for each rule and
        /// condition pair and is a valid identifier without quoting.
        /// </summary>
        private static string ColumnName(Guid mappingRuleId, Guid mappingConditionId)
        {
            return "mappingRule_" + mappingRuleId.ToString("N") + "_" + mappingConditionId.ToString("N");
        }


    }
}
