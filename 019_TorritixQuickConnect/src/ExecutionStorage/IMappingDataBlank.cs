using System;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ExecutionStorage
{
    /// <summary>
    /// Defines mapping data blank to keep info about mapping data
    /// </summary>
    public interface IMappingDataBlank
    {
        /// <summary>
        /// Source object for what this mapping data took place
        /// </summary>
        SystemEntry Entry { get; }

        /// <summary>
        /// Gets or sets target object anchor for data by specific mapping rule and condition
        /// </summary>
        /// <param name="mappingRuleId"></param>
        /// <param name="mappingConditionId"></param>
        string this[Guid mappingRuleId, Guid mappingConditionId] { get; set; }

        /// <summary>
        /// Gets or sets whether target object was mapped to source object by specific mapping rule
        /// </summary>
        /// <param name="mappingRuleId"></param>
        bool this[Guid mappingRuleId] { get; set; }

        /// <summary>
        /// Id of the source object
        /// </summary>
        int SystemEntryId { get; }

        /// <summary>
        /// Is source side
        /// </summary>
        bool IsSourceSide { get; }
    }
}
