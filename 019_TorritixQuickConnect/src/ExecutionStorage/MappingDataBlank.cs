/*
 * Holds in memory the mapping values gathered for one system entry on one side of a mapping: a
 * string for each rule-and-condition pair and a filtered flag for each rule. The two indexers are
 * the only way in. MappingDataBlankConverter reads them back rule by rule when it turns the blank
 * into a row of MappingDataTable.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ExecutionStorage
{
    /// <summary>
    /// Represents set of arbitrary mapping data for specific system entry.
    /// </summary>
    public class MappingDataBlank : IMappingDataBlank
    {
        private readonly int systemEntryId;
        private readonly SystemEntry entry;
        private readonly bool isSourceSide;
        /// <summary>
        /// The outer key is the mapping rule id and the inner key is the condition id. A rule's
        /// inner dictionary is created on its first write.
        /// </summary>
        private readonly Dictionary<Guid, Dictionary<Guid, string>> mappingData = new Dictionary<Guid, Dictionary<Guid, string>>();
        private readonly Dictionary<Guid, bool> mappingRuleFiltered = new Dictionary<Guid, bool>();
        private bool isFiltered;

        public MappingDataBlank(int systemEntryId, SystemEntry entry, bool isSourceSide)
        {
            this.systemEntryId = systemEntryId;
            this.entry = entry;
            this.isSourceSide = isSourceSide;
        }

        public int SystemEntryId
        {
            get { return systemEntryId; }
        }

        public bool IsSourceSide
        {
            get { return isSourceSide; }
        }

        public SystemEntry Entry
        {
            get { return entry; }
        }

        #region IMappingData Members

        /// <summary>
        /// The getter returns null when either the rule or the condition was never set, so a
        /// missing value looks the same as one stored as null.
        /// </summary>
        public string this[Guid mappingRuleId, Guid mappingConditionId]
        {
            get
            {
                Dictionary<Guid, string> rule;
                string value;
                if (mappingData.TryGetValue(mappingRuleId, out rule) && rule.TryGetValue(mappingConditionId, out value))
                {
                    return value;
                }
                return null;
            }
            set
            {
                Dictionary<Guid, string> rule;

                if (!mappingData.TryGetValue(mappingRuleId, out rule))
                {
                    rule = new Dictionary<Guid, string>();
                    mappingData.Add(mappingRuleId, rule);
                }
                // Indexer assignment overwrites an earlier value for the same condition, where Add
                // would throw.
                rule[mappingConditionId] = value;
            }
        }
        /// <summary>
        /// This holds a filtered flag for each rule, and a rule that was never set reads as false.
        /// </summary>
        public bool this[Guid mappingRuleId]
        {
            get { return mappingRuleFiltered.ContainsKey(mappingRuleId) && mappingRuleFiltered[mappingRuleId]; }
            set
            {
                // Removing the key first turns Add into an overwrite, so when the same rule is set
                // twice only the last value is kept.
                if (mappingRuleFiltered.ContainsKey(mappingRuleId))
                {
                    mappingRuleFiltered.Remove(mappingRuleId);
                }
                mappingRuleFiltered.Add(mappingRuleId, value);
            }
        }

        #endregion
    }
}
