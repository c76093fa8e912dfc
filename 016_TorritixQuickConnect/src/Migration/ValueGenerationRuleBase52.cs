using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.Migration
{
    /// <summary>
    /// Base of the older value generation rules; RuleType picks the serializer branch in
    /// ValueGenerationRuleSerializer52.WriteXml.
    /// </summary>
    public abstract class ValueGenerationRuleBase52
    {
        protected ValueGenerationRuleBase52()
        {
        }
        public abstract ValueGenerationRuleType52 RuleType
        {
            get;
        }

        /// <summary>
        /// When implemented in a derived class, gets a string which shows the user what source data
        /// is being used to generate new value.
        /// </summary>
        /// <returns>A string which shows attribute source for new value.</returns>
        public abstract string DisplayView
        {
            get;
        }
    }
}
