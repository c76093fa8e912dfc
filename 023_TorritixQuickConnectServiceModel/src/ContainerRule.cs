/*
 * Describes how a container is picked: either a fixed ContainerNode or a ValueGenerationRule. The
 * two argument constructors each set one field and the default constructor sets neither;
 * IsFixedContainer and IsValueGenerationRule report which is present by checking for null.
 * WriteXml nests each set field in its own wrapper inside a containerRule element, ReadXml fills
 * the fields back from those wrappers, and ToString labels the active choice.
 */
using System;
using System.Xml;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    public class ContainerRule : ConfigurationObject<ContainerRule>
    {
        private const string containerRuleTag = "containerRule";
        private const string fixedContainerTag = "fixedContainer";
        private const string ruleTag = "rule";

        ContainerNode fixedContainer;
        ValueGenerationRule rule;

        public ContainerRule()
        {}

        public ContainerRule(ContainerNode fixedContainer)
        {
            if (fixedContainer == null)
                throw new ArgumentNullException(fixedContainerTag);
            this.fixedContainer = fixedContainer;
        }

        public ContainerRule(ValueGenerationRule rule)
        {
            if (rule == null)
                throw new ArgumentNullException(ruleTag);
            // A rule without an InnerRule is refused here, so a ContainerRule built through this
            // constructor carries one.
            if (rule.InnerRule == null)
                throw new ArgumentException("invalid rule", "rule.InnerRule");

            this.rule = rule;
        }

        public ContainerNode FixedContainer
        {
            get { return fixedContainer; }
        }

        public ValueGenerationRule Rule
        {
            get { return rule; }
        }

        public bool IsFixedContainer
        {
            get
            {
                return fixedContainer != null;
            }
        }

        public bool IsValueGenerationRule
        {
            get
            {
                return rule != null;
            }
        }

        public override void ReadXml(XmlReader reader)
        {
            // Scans to the end of the reader, and the containerRule element itself carries
            // nothing, so it is skipped. A wrapper is entered only when it is not empty: Read
            // moves to its first child, IsStartElement skips whitespace and checks for an element,
            // and that element goes to XmlTools.CreateFromReader. Reading does not clear the other
            // field, so XML holding both wrappers sets both.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case ContainerRule.containerRuleTag:
                            break;
                        case ContainerRule.fixedContainerTag:
                            if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())
                            {
                                fixedContainer = XmlTools.CreateFromReader<ContainerNode>(reader);
                            }
                            break;
                        case ContainerRule.ruleTag:
                            if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())
                            {
                                rule = XmlTools.CreateFromReader<ValueGenerationRule>(reader);
                            }
                         break;
                    }
                }
            }
        }

        public override void WriteXml(System.Xml.XmlWriter writer)
        {
            // write container rule root tag
            writer.WriteStartElement(containerRuleTag);

            //write fixedContainer
            if (fixedContainer != null)
            {
                // With neither field set, the output is an empty containerRule element; with both
                // set, the fixed container is written first.
                writer.WriteStartElement(fixedContainerTag);
                fixedContainer.WriteXml(writer);
                writer.WriteEndElement();
            }

            // write rule
            if (rule != null)
            {
                writer.WriteStartElement(ruleTag);
                rule.WriteXml(writer);
                writer.WriteEndElement();
            }

            // close container rule root tag
            writer.WriteEndElement();
        }

        public override string ToString()
        {
            if (IsConfigured == false)
                return null;
            // The fixed container takes precedence when both fields are set.
            if (IsFixedContainer)
            {
                return "FixedContainer";
            }
            // Here rule is non-null: IsConfigured excluded both being null, and the branch above
            // took the fixed case.
            return rule.RuleType.ToString();
        }

        internal bool IsConfigured
        {
            get { return fixedContainer != null || rule != null; }
        }
    }
}
