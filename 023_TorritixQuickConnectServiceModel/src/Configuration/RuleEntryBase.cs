using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// The base of all rule entries.
    /// You should not derive from this class directly outside of the Torritix.QuickConnect.ServiceModel namespace.
    /// </summary>
    /// <seealso cref="TextRuleEntry"/>
    /// <seealso cref="AttributeRuleEntry"/>
    public abstract class RuleEntryBase
    {
        /// <summary>
        /// Gives an idea what type of entry the this instance is.
        /// </summary>
        public abstract RuleEntryType Type { get; }

        /// <summary>
        /// A representation of the rule entry, usually used for tiny detail views.
        /// </summary>
        public abstract string ShortDisplayView { get; }
        /// <summary>
        /// A representation of the rule entry, usually used for detail views, hovering, etc.
        /// </summary>
        public abstract string LongDisplayView { get; }
    }
}
