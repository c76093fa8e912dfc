/*
 * Builds the condition columns for one mapping rule. It adds one MappingConditionColumn per
 * condition, in the rule's enumeration order, and each carries the rule id.
 */
using JalneBex.Common.Configuration;
using JalneBex.QcProjects.Tables;

namespace JalneBex.ExecutionStorage {
	
	internal class MappingRuleColumns : TableColumnCollection {
		public MappingRuleColumns(MappingRule mappingRule) {
			foreach (MappingCondition mappingCondition in mappingRule) {
				AddColumn(new MappingConditionColumn(mappingRule.Id, mappingCondition.Id));
			}
		}
	}
}
