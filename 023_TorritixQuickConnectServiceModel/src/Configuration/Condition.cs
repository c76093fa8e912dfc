using System;
using System.Xml;
using Torritix.QuickConnect.UnifiedConnectorModel;

using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    public class Condition : ConfigurationObject<Condition>
    {
        const string conditionTag = "condition";
        const string sourceRuleTag = "sourceRule";
        const string operatorAttributeName = "operator";
        const string valueAttributeName = "value";
        
        private ValueGenerationRule sourceRule = null;

        private ConditionOperator conditionOperator = ConditionOperator.Contains;

        private string value = String.Empty;


        /// <summary>
        /// Used for XML reading. sourceRule stays null until ReadXml finds one.
        /// </summary>
        public Condition()
        { }

        public Condition(ValueGenerationRule sourceRule)
            : this(sourceRule, ConditionOperator.Contains, String.Empty)
        { }

        public Condition(ValueGenerationRule sourceRule, ConditionOperator conditionOperator, string value)
        {
            if (object.ReferenceEquals(sourceRule, null))
            {
                throw new ArgumentNullException(sourceRuleTag);
            }

            // A source rule without an InnerRule is rejected.
            if (object.ReferenceEquals(sourceRule.InnerRule, null))
            {
                throw new ArgumentException("invalid sourceRule", "sourceRule.InnerRule");
            }

            this.sourceRule = sourceRule;
            this.conditionOperator = conditionOperator;
            this.value = value;
        }

        public ConditionOperator Operator
        {
            get { return conditionOperator; }
            set { conditionOperator = value; }
        }

        public ValueGenerationRule SourceRule
        {
            get { return sourceRule; }
        }

        public string Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public override void ReadXml(XmlReader reader)
        {
            // The loop reads until the reader is exhausted, not just to the condition's end tag.
            // Any element it meets is handled by name.
            while (reader.Read())
            {
                // Only detect start elements.
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                    case conditionTag:
                        // A missing attribute keeps the current value, by default Contains and an
                        // empty string.
                        if (reader.MoveToAttribute(operatorAttributeName))
                        {
                            String i = reader.ReadContentAsString();
                            // Enum.Parse is case-sensitive, accepts numeric strings, and throws on
                            // unknown names.
                            conditionOperator = (ConditionOperator)Enum.Parse(typeof(ConditionOperator), i);
                        }
                        if (reader.MoveToAttribute(valueAttributeName))
                        {
                            value = reader.ReadContentAsString();
                        }
                        break;
                    case sourceRuleTag:
                        // An empty sourceRule element leaves the current rule as it is.
                        if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())
                        {
                            sourceRule = XmlTools.CreateFromReader<ValueGenerationRule>(reader);					
                        }
                        break;
                    default:
                        // Unknown elements are logged and skipped instead of failing the read.
                        log.Warn("XmlNode '{0}' is unknown!", reader.Name);
                            break;
                    }
                }
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(conditionTag);
            writer.WriteAttributeString(operatorAttributeName, conditionOperator.ToString());
            writer.WriteAttributeString(valueAttributeName, value);
            // With a null source rule no sourceRule element is written, so reading that XML back
            // leaves the rule null.
            if (sourceRule != null)
            {
                writer.WriteStartElement(sourceRuleTag);
                sourceRule.WriteXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
    }
}
