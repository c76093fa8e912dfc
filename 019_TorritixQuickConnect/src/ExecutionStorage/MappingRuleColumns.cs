/*
 * Builds the column set for one mapping rule. Each condition the rule enumerates yields a
 * nvarchar(900) MappingConditionColumn named from both ids, e.g. mappingRule_<rule N>_<condition
 * N>. The rule's filtered column is built here too but kept in IsFilteredColumn, not added to the
 * collection.
 */
using System;
using Torritix.QuickConnect.QcProjects.Tables;
using Torritix.QuickConnect.ServiceModel;

namespace Torritix.QuickConnect.ExecutionStorage
{
    /// <summary>
    /// Provides a TableColumnCollection that is based on a MappingRule.
    /// </summary>
    class MappingRuleColumns : TableColumnCollection
    {
        public readonly Guid MappingRuleId;

        public MappingRuleColumns(MappingRule mappingRule)
        {
            this.MappingRuleId = mappingRule.Id;

            // The conditions come out in the rule's enumeration order, so the columns are added in
            // that order.
            foreach(MappingCondition mappingCondition in mappingRule)
            {
                this.AddColumn(new MappingConditionColumn(mappingRule.Id, mappingCondition.Id));
            }

            // This only sets the property. AddColumn is not called, so iterating the collection
            // does not return the filtered column.
            this.IsFilteredColumn = new MappingRuleFilteredColumn(mappingRule.Id);
        }

        public MappingRuleFilteredColumn IsFilteredColumn
        {
            get;
            set;
        }
    }
}
