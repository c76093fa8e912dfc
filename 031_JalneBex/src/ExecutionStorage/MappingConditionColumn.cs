/*
 * A nvarchar(900) column for one mapping condition of one mapping rule. It keeps both ids so the
 * converter can look up the matching value in a data blank.
 */
using System.Data;
using JalneBex.QcProjects.Tables;

namespace JalneBex.ExecutionStorage {
	internal class MappingConditionColumn : TableColumn {
		public readonly System.Guid MappingRuleId;
		public readonly System.Guid MappingConditionId;

		public MappingConditionColumn(System.Guid mappingRuleId, System.Guid mappingConditionId)
			: base(ColumnName(mappingRuleId, mappingConditionId), "nvarchar(900)", SqlDbType.NVarChar) {
			MappingRuleId = mappingRuleId;
			MappingConditionId = mappingConditionId;
		}

		/// <summary>
		/// The "N" format writes each guid as 32 hex digits with no hyphens, so every name is 12 +
		/// 32 + 1 + 32 = 77 characters long.
		/// </summary>
		private static string ColumnName(System.Guid mappingRuleId, System.Guid mappingConditionId) {
			return "mappingRule_" + mappingRuleId.ToString("N") + "_" + mappingConditionId.ToString("N");
		}
	}
}
