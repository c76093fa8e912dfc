using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    using System;
    using System.Xml;

    /// <summary>
    /// Wraps one concrete rule so the configuration layer can hold, list and serialize any rule
    /// kind through a single type.
    /// </summary>
    public class ValueGenerationRule : ConfigurationObject<ValueGenerationRule>
    {
        /// <summary>
        /// Null after the public constructor until ReadXml runs; RuleType and DisplayView throw
        /// NullReferenceException while it is null.
        /// </summary>
        private ValueGenerationRuleBase innerRule = null;

        public ValueGenerationRule()
        {
        }

        internal ValueGenerationRule(ValueGenerationRuleBase rule)
        {
            // A wrapper built in code must hold a rule; only the XML path may leave it empty.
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
        /// The As* properties return null unless the wrapped rule is of that kind, so callers check
        /// RuleType or test for null first.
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

        public ExtensionRule AsExtensionRule
        {
            get
            {
                return innerRule as ExtensionRule;
            }
        }

        public ParentObjectRule AsParentObjectRule
        {
            get
            {
                return innerRule as ParentObjectRule;
            }
        }

        public MergeValueRule AsMergeValueRule
        {
            get
            {
                return innerRule as MergeValueRule;
            }
        }

        private static DefaultValueGenerationRuleSerializer valueGenerationRuleSerializer = new DefaultValueGenerationRuleSerializer();

        /// <summary>
        /// Reads and writes every rule; the migration swaps in one that also reads older rule
        /// kinds.
        /// </summary>
        public static DefaultValueGenerationRuleSerializer ValueGenerationRuleSerializer
        {
            get { return valueGenerationRuleSerializer; }
            set { valueGenerationRuleSerializer = value ?? new DefaultValueGenerationRuleSerializer(); }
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
            // Replaces the wrapped rule; it becomes null if the reader holds no known rule
            // element.
            this.innerRule = ValueGenerationRuleSerializer.ReadXml(reader);
        }

        public override void WriteXml(XmlWriter writer)
        {
            ValueGenerationRuleSerializer.WriteXml(writer, this.innerRule);
        }

        /// <summary>
        /// The console copies an edited rule back into the listed wrapper through the setter.
        /// </summary>
        public ValueGenerationRuleBase InnerRule
        {
            get
            {
                return innerRule;
            }
            set
            {
                innerRule = value;
            }
        }
    }

    /// <summary>
    /// Rejects null wrappers and wrappers with no inner rule, so every stored item can report its
    /// type and be written out.
    /// </summary>
    public class ValueGenerationRuleCollection : ConfigurationObjectsCollection<ValueGenerationRule>
    {
        internal ValueGenerationRuleCollection()
		{
        }

		/// <summary>
		/// The item is removed before inserting, so newIndex counts positions after removal; moving
		/// index 0 to 2 in [A,B,C] gives [B,C,A].
		/// </summary>
		public void MoveRule(int oldIndex, int newIndex)
		{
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
			// No bounds check: the last index raises an out-of-range error from InsertItem.
			this.MoveRule(ruleIndex, ruleIndex + 1);
		}

		public void MoveRuleUp(int ruleIndex)
		{
			// No bounds check: index 0 gives -1 and fails on insert.
			this.MoveRule(ruleIndex, ruleIndex - 1);
		}

        protected override void ValidateItem(ValueGenerationRule item)
        {
            base.ValidateItem(item);

            // Catches wrappers made by the public constructor and never loaded.
            if (item.InnerRule == null)
            {
                throw new ArgumentException("invalid rule", "item.InnerRule");
            }
        }
    }

    /// <summary>
    /// The only public way to create rules, since the wrapper constructor and the rule constructors
    /// are internal.
    /// </summary>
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

        /// <summary>
        /// An attribute of the object that a reference attribute of the source object names.
        /// </summary>
        public static ValueGenerationRule CreateAttributeOfReferenceObjectValueRule()
        {
            return new ValueGenerationRule(new AttributeValueRule { ObjectRule = ObjectRule.CreateReferencedObjectRule() });
        }

        /// <summary>
        /// An attribute of the container that holds the source object.
        /// </summary>
        public static ValueGenerationRule CreateAttributeOfParentObjectValueRule()
        {
            return new ValueGenerationRule(new AttributeValueRule { ObjectRule = ObjectRule.CreateParentContainerRule() });
        }

        public static ValueGenerationRule CreateByRuleValueRule()
        {
            return new ValueGenerationRule(new ByRuleValueRule());
        }

        public static ValueGenerationRule CreateExtensionRule()
        {
            return new ValueGenerationRule(new ExtensionRule());
        }

        public static ValueGenerationRule CreateParentObjectRule()
        {
            return new ValueGenerationRule(new ParentObjectRule());
        }

        public static ValueGenerationRule CreateMergeValueRule()
        {
            return new ValueGenerationRule(new MergeValueRule());
        }
    }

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
            get { return ValueGenerationRuleType.NullValue; }
        }

        public override string DisplayView
        {
            get { return "[null value]"; }
        }
    }

    /// <summary>
    /// The value of an attribute of the source object, or of the object its ObjectRule points
    /// to, optionally cut, trimmed, padded and recased as an attribute rule entry is.
    /// </summary>
    public class AttributeValueRule : ValueGenerationRuleBase
    {
        internal AttributeValueRule()
        {
            SourceAttributeName = string.Empty;
            FromPosition = 0;
            ToPosition = -1;
            PaddingChar = '.';
            ChangeCapitalizationTo = Case.Uppercase;
        }

        public string SourceAttributeName { get; set; }

        /// <summary>
        /// The object the attribute is read from; null for the source object itself.
        /// </summary>
        public ObjectRule ObjectRule { get; set; }

        /// <summary>
        /// Which values of a multi-valued attribute are used.
        /// </summary>
        public UseMVAttributeValues UseMVAttributeValues { get; set; }

        public bool CutAttributeValue { get; set; }

        public int FromPosition { get; set; }

        public int ToPosition { get; set; }

        public bool PadRight { get; set; }

        public char PaddingChar { get; set; }

        public bool TrimAttributeValue { get; set; }

        public bool ChangeCapitalization { get; set; }

        public Case ChangeCapitalizationTo { get; set; }

        /// <summary>
        /// True when the value is changed on its way: cut, trimmed, padded or recased.
        /// </summary>
        public bool HaveOptions()
        {
            return CutAttributeValue || TrimAttributeValue || PadRight || ChangeCapitalization;
        }

        public override ValueGenerationRuleType RuleType
        {
            get { return ValueGenerationRuleType.AttributeValue; }
        }

        public override string DisplayView
        {
            get { return this.SourceAttributeName; }
        }
    }

    /// <summary>
    /// The value an extension computes.
    /// </summary>
    public class ExtensionRule : ValueGenerationRuleBase
    {
        public ExtensionCommand Extension { get; set; }

        public override ValueGenerationRuleType RuleType
        {
            get { return ValueGenerationRuleType.Extension; }
        }

        public override string DisplayView
        {
            get { return Extension == null ? string.Empty : "<Generated by extension " + Extension.Id + ">"; }
        }
    }

    /// <summary>
    /// The container that holds the source object.
    /// </summary>
    public class ParentObjectRule : ValueGenerationRuleBase
    {
        internal ParentObjectRule()
        {
        }

        public override ValueGenerationRuleType RuleType
        {
            get { return ValueGenerationRuleType.ParentObject; }
        }

        public override string DisplayView
        {
            get { return "[parent object]"; }
        }
    }

    /// <summary>
    /// The values of a multi-valued source attribute merged into the target's by MethodToMerge.
    /// </summary>
    public class MergeValueRule : ValueGenerationRuleBase
    {
        internal MergeValueRule()
        {
            SourceAttributeName = string.Empty;
        }

        public string SourceAttributeName { get; set; }

        public MergeMethod MethodToMerge { get; set; }

        public override ValueGenerationRuleType RuleType
        {
            get { return ValueGenerationRuleType.MergeRule; }
        }

        public override string DisplayView
        {
            get { return this.SourceAttributeName; }
        }
    }

    public class ByRuleValueRule : ValueGenerationRuleBase
    {
        private RuleEntryCollection ruleEntries;

        internal ByRuleValueRule()
        {
            // The setter is private, so the collection instance is fixed for the rule's lifetime
            // and is only filled in place.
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

                // Concatenates each entry's short form with no separator, e.g. entries "a" and "b"
                // show as "ab".
                foreach (RuleEntry entry in this.RuleEntries)
                {
                    builder.Append(entry.ShortDisplayView);
                }

                return builder.ToString();
            }
        }
    }
}
