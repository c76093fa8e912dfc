using System;

using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Creates instances of <see cref="RuleEntry"/>.
    /// </summary>
    public static class RuleEntryFactory
    {
        /// <summary>
        /// Creates a new instance of a <see cref="RuleEntry"/> with type <see cref="RuleEntryType.Text"/>.
        /// </summary>
        public static RuleEntry CreateTextRuleEntry()
        {
            return new RuleEntry(new TextRuleEntry());
        }
        /// <summary>
        /// Creates a new instance of a <see cref="RuleEntry"/> with type <see cref="RuleEntryType.Attribute"/>.
        /// <see cref="AttributeRuleEntry.AttributeName"/> will be non-null, but not necessarily valid.
        /// </summary>
        public static RuleEntry CreateAttributeRuleEntry()
        {
            // The new entry starts with an empty attribute name, so it is non-null but names no
            // attribute.
            return new RuleEntry(new AttributeRuleEntry());
        }
    }
}
