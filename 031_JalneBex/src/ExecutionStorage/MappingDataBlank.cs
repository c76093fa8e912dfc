/*
 * Holds one imported object's mapping condition values in memory, together with its entry id, its
 * system entry and its side. The values are written through the two-guid indexer and later read
 * back by MappingDataBlankConverter when it builds a table row.
 */
using System.Collections.Generic;
using JalneBex.ConnectorModel;
using JalneBex.QcProjects.Tables;

namespace JalneBex.ExecutionStorage {
	/// <summary>
	/// Simple class for storing <see cref="IMappingDataBlank"/> data.
	/// </summary>
	internal class MappingDataBlank : IMappingDataBlank {
		private readonly int systemEntryId;
		private readonly SystemEntry entry;
		private readonly bool isSourceSide;
		/// <summary>
		/// This is a two-level lookup: the outer key is the rule id, and the inner key is the
		/// condition id.
		/// </summary>
		private readonly Dictionary<System.Guid, Dictionary<System.Guid, string>> mappingData = new Dictionary<System.Guid, Dictionary<System.Guid, string>>();

		public MappingDataBlank(int systemEntryId, SystemEntry entry, bool isSourceSide) {
			this.systemEntryId = systemEntryId;
			this.entry = entry;
			this.isSourceSide = isSourceSide;
		}

		public int SystemEntryId { get { return systemEntryId; } }
		public bool IsSourceSide { get { return isSourceSide; } }
		public SystemEntry Entry { get { return entry; } }

		/// <summary>
		/// The getter returns null when either the rule or the condition is missing. The setter
		/// creates a rule's inner dictionary on its first write and overwrites any earlier value
		/// for the same condition.
		/// </summary>
		public string this[System.Guid mappingRuleId, System.Guid mappingConditionId] {
			get {
				Dictionary<System.Guid, string> mappingRule;
				if (mappingData.TryGetValue(mappingRuleId, out mappingRule)) {
					string value;
					if (mappingRule.TryGetValue(mappingConditionId, out value)) {
						return value;
					}
				}
				return null;
			}
			set {
				Dictionary<System.Guid, string> mappingRule;
				if (!mappingData.TryGetValue(mappingRuleId, out mappingRule)) {
					mappingRule = new Dictionary<System.Guid, string>();
					mappingData.Add(mappingRuleId, mappingRule);
				}
				mappingRule[mappingConditionId] = value;
			}
		}
	}
}
