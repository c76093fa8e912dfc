using System;
using System.Xml;

using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// A <see cref="RuleEntry"/> represents a "smallest unit" of a generation rule.
    /// E.g. for the mailNickname generation rule <c>%&lt;givenName&gt;.%&lt;sn&gt;</c> the entries are <c>%&lt;givenName&gt;</c>, <c>.</c> and <c>%&lt;sn&gt;</c>.
    /// </summary>
    /// <seealso cref="RuleEntryFactory"/>
    public class RuleEntry: ConfigurationObject<RuleEntry>
    {
        /// <summary>
        /// Does all the work through this wrapped entry. A parameterless instance has none until
        /// ReadXml runs, so the members that read from it throw before then.
        /// </summary>
        private RuleEntryBase innerEntry;
        /// <summary>
        /// Creates a new uninitialized instance.
        /// </summary>
        public RuleEntry()
        {
        }
        /// <summary>
        /// Refuses null, so an entry built by the factory always has an inner entry.
        /// </summary>
        internal RuleEntry(RuleEntryBase ruleEntryImpl)
        {
            if (ruleEntryImpl == null)
                throw new ArgumentNullException();
            this.innerEntry = ruleEntryImpl;
        }

        /// <summary>
        /// Gives an idea what type of entry the this instance is.
        /// </summary>
        /// <seealso cref="AsTextRuleEntry"/>
        /// <seealso cref="AsAttributeRuleEntry"/>
        public RuleEntryType Type
        {
            get { return innerEntry.Type; }
        }

        /// <summary>
        /// A representation of the rule entry, usually used for tiny detail views.
        /// </summary>
        public string ShortDisplayView
        {
            get { return innerEntry.ShortDisplayView; }
        }

        /// <summary>
        /// A representation of the rule entry, usually used for detail views, hovering, etc.
        /// </summary>
        public string LongDisplayView
        {
            get { return innerEntry.LongDisplayView; }
        }

        /// <summary>
        /// Returns <c>this</c> as a <see cref="TextRuleEntry"/>.
        /// If the <see cref="Type"/> is <see cref="RuleEntryType.Text"/> this method will returns <c>this</c> as a <see cref="TextRuleEntry"/>,
        /// otherwise it will return null.
        /// </summary>
        /// <seealso cref="AsAttributeRuleEntry"/>
        public TextRuleEntry AsTextRuleEntry
        {
            get { return innerEntry as TextRuleEntry; }
        }

        /// <summary>
        /// Returns <c>this</c> as a <see cref="AttributeRuleEntry"/>.
        /// If the <see cref="Type"/> is <see cref="RuleEntryType.Attribute"/> this method will returns <c>this</c> as a <see cref="AttributeRuleEntry"/>,
        /// otherwise it will return null.
        /// </summary>
        /// <seealso cref="AsTextRuleEntry"/>
        public AttributeRuleEntry AsAttributeRuleEntry
        {
            get { return innerEntry as AttributeRuleEntry; }
        }

        /// <inheritdoc />
        public override void ReadXml(XmlReader reader)
        {
            // Replaces the inner entry with whatever the serializer returns, which may change its
            // Type.
            innerEntry = RuleEntrySerializer.ReadXml(reader);
        }

        /// <inheritdoc />
        public override void WriteXml(XmlWriter writer)
        {
            RuleEntrySerializer.WriteXml(writer, innerEntry);
        }

        /// <summary>
        /// Exposed internally so that the collection can reject entries that were never
        /// initialised.
        /// </summary>
        internal RuleEntryBase InnerEntry
        {
            get { return innerEntry; }
        }
    }
}
