/*
 * Wraps one value-generation rule behind a single configuration object, keeps an ordered
 * collection of such wrappers, and defines the concrete rule kinds. ValueGenerationRule holds an
 * inner rule and forwards RuleType and DisplayView to it. Its typed As… accessors yield null for
 * other kinds, and it hands XML reading and writing to ValueGenerationRuleSerializer. The wrapper
 * constructor that takes a rule is internal, and so are the rule constructors, so outside code
 * gets a filled wrapper through ValueGenerationRuleFactory or through ReadXml. The collection
 * refuses wrappers whose inner rule is null and can reorder its items.
 */
namespace JalneBex.Common.Configuration
{
    using System;
    using System.Xml;

    public class ValueGenerationRule : ConfigurationObject<ValueGenerationRule>
    {
        /// <summary>
        /// Null after the public constructor until ReadXml runs; while it is null, RuleType and
        /// DisplayView throw NullReferenceException.
        /// </summary>
        private ValueGenerationRuleBase innerRule = null;

        public ValueGenerationRule()
        {
        }

        /// <summary>
        /// Used by the factory; the null check keeps every wrapper built this way acceptable to the
        /// collection's ValidateItem.
        /// </summary>
        internal ValueGenerationRule(ValueGenerationRuleBase rule)
        {
            if (rule == null)
                throw new ArgumentNullException();

            this.innerRule = rule;
        }

        public ValueGenerationRuleType RuleType
        {
            get
            {
                return this.innerRule.RuleType;
            }
        }

        public string DisplayView
        {
            get
            {
                return this.innerRule.DisplayView;
            }
        }

        /// <summary>
        /// Each As… accessor uses as, so it returns null when the inner rule is of another kind or
        /// unset; check RuleType or the result before use.
        /// </summary>
        public StringValueRule AsStringValueRule
        {
            get
            {
                return innerRule as StringValueRule;
            }
        }

        public NullValueRule AsNullValueRule
        {
            get
            {
                return innerRule as NullValueRule;
            }
        }

        public AttributeValueRule AsAttributeValueRule
        {
            get
            {
                return innerRule as AttributeValueRule;
            }
        }

        public ScriptRule AsScriptRule
        {
            get
            {
                return innerRule as ScriptRule;
            }
        }

        public ByRuleValueRule AsByRuleValueRule
        {
            get
            {
                return innerRule as ByRuleValueRule;
            }
        }

        public override void ReadXml(XmlReader reader)
        {
            // Replaces the inner rule outright, so the wrapper can change kind. The previous rule
            // is discarded even when the read finds no known element and yields null.
            this.innerRule = ValueGenerationRuleSerializer.ReadXml(reader);
        }

        public override void WriteXml(XmlWriter writer)
        {
            // A null inner rule is passed to the serializer, and its RuleType access then throws.
            ValueGenerationRuleSerializer.WriteXml(writer, this.innerRule);
        }

        internal ValueGenerationRuleBase InnerRule
        {
            get
            {
                return innerRule;
            }
        }
    }

    public class ValueGenerationRuleCollection : JalneBex.Common.Collections.DenyNullsCollection<ValueGenerationRule>
    {
        internal ValueGenerationRuleCollection()
		{
        }

		/// <summary>
		/// newIndex counts positions after the removal. For example, [A, B, C] with MoveRule(0, 2)
		/// first removes A to give [B, C], then inserts at 2 to give [B, C, A]. If the insert
		/// throws, the rule goes back to oldIndex and the exception is rethrown, so the order is as
		/// before.
		/// </summary>
		public void MoveRule(int oldIndex, int newIndex)
		{
            // Read before removal, so a bad oldIndex fails while the collection is still
            // unchanged.
            var rule = this[oldIndex];

            this.RemoveItem(oldIndex);
            try
            {
                this.InsertItem(newIndex, rule);
            }
            catch
            {
                this.InsertItem(oldIndex, rule);
                throw;
            }
		}

		public void MoveRuleDown(int ruleIndex)
		{
			// On the last item this asks for a slot one past the end; for example, with 3 items
			// MoveRuleDown(2) removes the item and inserts at 3 while only 2 remain.
			this.MoveRule(ruleIndex, ruleIndex + 1);
		}

		public void MoveRuleUp(int ruleIndex)
		{
			// MoveRuleUp(0) asks for index -1.
			this.MoveRule(ruleIndex, ruleIndex - 1);
		}

        protected override void ValidateItem(ValueGenerationRule item)
        {
            base.ValidateItem(item);

            // After the base check, a wrapper with no inner rule, such as one made by the public
            // constructor and never read, is refused with ArgumentException.
            if (item.InnerRule == null)
            {
                throw new ArgumentException("invalid rule", "item.InnerRule");
            }
        }
    }

    public static class ValueGenerationRuleFactory
    {
        public static ValueGenerationRule CreateStringValueRule()
        {
            return new ValueGenerationRule(new StringValueRule());
        }

        public static ValueGenerationRule CreateNullValueRule()
        {
            return new ValueGenerationRule(new NullValueRule());
        }

        public static ValueGenerationRule CreateAttributeValueRule()
        {
            return new ValueGenerationRule(new AttributeValueRule());
        }

        public static ValueGenerationRule CreateScriptRule()
        {
            return new ValueGenerationRule(new ScriptRule());
        }

        public static ValueGenerationRule CreateByRuleValueRule()
        {
            return new ValueGenerationRule(new ByRuleValueRule());
        }
    }

    /// <summary>
    /// Each concrete rule reports a fixed RuleType, which the serializer switches on to choose the
    /// element it writes, and a DisplayView text for showing the rule.
    /// </summary>
    public abstract class ValueGenerationRuleBase
    {
        public abstract ValueGenerationRuleType RuleType { get; }

        public abstract string DisplayView { get; }

        protected ValueGenerationRuleBase()
        {
        }
    }

    public class NullValueRule : ValueGenerationRuleBase
    {
        internal NullValueRule()
        {
        }

        public override ValueGenerationRuleType RuleType
        {
            get
            {
                return ValueGenerationRuleType.NullValue;
            }
        }

        public override string DisplayView
        {
            get
            {
                return "[null value]";
            }
        }
    }

    public class AttributeValueRule : ValueGenerationRuleBase
    {
        private string sourceAttributeName;

        internal AttributeValueRule()
        {
            // Starts as an empty string, so the DisplayView of a fresh rule is empty rather than
            // null.
            this.SourceAttributeName = string.Empty;
        }

        public string SourceAttributeName
        {
            get
            {
                return sourceAttributeName;
            }
            set
            {
                sourceAttributeName = value;
            }
        }

        public override ValueGenerationRuleType RuleType
        {
            get
            {
                return ValueGenerationRuleType.AttributeValue;
            }
        }

        public override string DisplayView
        {
            get
            {
                return this.SourceAttributeName;
            }
        }
    }

    public class ScriptRule : ValueGenerationRuleBase
    {
        private string scriptBody;

        internal ScriptRule()
        {
            // Starts empty, so DisplayView stays empty until a body is set; any non-empty body
            // shows the fixed placeholder, not the script text.
            this.ScriptBody = string.Empty;
        }

        public string ScriptBody
        {
            get
            {
                return scriptBody;
            }
            set
            {
                scriptBody = value;
            }
        }

        public override ValueGenerationRuleType RuleType
        {
            get
            {
                return ValueGenerationRuleType.Script;
            }
        }

        public override string DisplayView
        {
            get
            {
                return string.IsNullOrEmpty(this.ScriptBody) ? string.Empty : "<Generated by script>";
            }
        }
    }

    public class ByRuleValueRule : ValueGenerationRuleBase
    {
        private RuleEntryCollection ruleEntries;

        internal ByRuleValueRule()
        {
            // The collection is created once and its setter is private, so entries are added in
            // place, as the serializer does while reading.
            this.RuleEntries = new RuleEntryCollection();
        }

        public RuleEntryCollection RuleEntries
        {
            get
            {
                return ruleEntries;
            }
            private set
            {
                ruleEntries = value;
            }
        }

        public override ValueGenerationRuleType RuleType
        {
            get { return ValueGenerationRuleType.Rule; }
        }

        public override string DisplayView
        {
            get
            {
                var builder = new System.Text.StringBuilder();

                // Concatenates each entry's ShortDisplayView with no separator; entries showing
                // "AB" and "-1" give "AB-1", and an empty collection gives an empty string.
                foreach (RuleEntry entry in this.RuleEntries)
                {
                    builder.Append(entry.ShortDisplayView);
                }

                return builder.ToString();
            }
        }
    }
}
