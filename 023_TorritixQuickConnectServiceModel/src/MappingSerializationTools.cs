/*
 * Reads and writes mapping rules and their conditions as XML by hand, as extension methods on
 * MappingRule, MappingCondition and ContainerNodeCollection. A rule pairs two connections taken
 * from its Parent. The scope1, filter1 and system1Rule tags hold data for Connection1Id, and the
 * matching 2 tags hold data for Connection2Id. The writer emits a mappingRule element with its id,
 * then every mappingCondition, then scope1, scope2, filter1 and filter2. The readers match
 * elements by name, so that order is not required on input. The rule must have its Parent set
 * before reading, because both connection ids come from it.
 */
using System;
using System.Linq;
using System.Xml;

using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    #region MappingSerializationTools
    /// <summary>
    /// Provides XML serialization for mapping rules.
    /// </summary>
    /// <remarks>
    /// XmlSerializer does not work well with recursive structures such as MappingRule.
    /// Maybe there is a way to tell XmlSerializer that Filter is structured but QC's Filter is not derived from structured,
    /// but it is however unknown how to tell MappingRule that Filter[i] is actually Condition and not Filter.
    /// </remarks>
    static class MappingSerializationTools
    {
        #region Read members
        // (id attr)?
        // scope(1=[cont]) filter(1=[])
        // scope(2=[cont]) filter(2=[])
        // (mappingCond)+
        internal static void ReadXml(this MappingRule rule, XmlReader reader)
        {
            // Scans every following node and acts only on element names it matches, skipping the
            // rest; conditions and containers that are read are added to whatever the rule already
            // holds.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case mappingRuleTag:
                            // The id is stored in the braced "B" GUID form, which new Guid(string)
                            // accepts when reading it back.
                            if (reader.MoveToAttribute(idAttributeName))
                            {
                                // NOTE: do not call SetId here.
                                rule.Id = new Guid(reader.ReadContentAsString());
                            }

                            // Returns from the id attribute to the element node, so the next Read
                            // continues from the element itself.
                            reader.MoveToElement();
                            break;
                        case mappingConditionTag:
                            // Each condition is created bound to the rule's Parent so that its
                            // reader can resolve both connection ids; it is then filled by the
                            // MappingCondition overload below.
                            MappingCondition ncond =
                                XmlTools.ReadInOuterScope<MappingCondition>(reader, new MappingCondition(rule.Parent),
                                                                            (r, cond) => ReadXml(cond, r), false);
                            rule.Add(ncond);
                            break;
                        case scopeTag1:
                            // ReadSubtree limits the container reader to this scope element, so
                            // its loop cannot run on into sibling elements.
                            ReadXml(rule.Containers[rule.Parent.Connection1Id], reader.ReadSubtree());
                            break;
                        case scopeTag2:
                            ReadXml(rule.Containers[rule.Parent.Connection2Id], reader.ReadSubtree());
                            break;
                        case filterTag1:
                            rule.Filter[rule.Parent.Connection1Id].ReadXml(reader.ReadSubtree());
                            break;
                        case filterTag2:
                            rule.Filter[rule.Parent.Connection2Id].ReadXml(reader.ReadSubtree());
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Adds a ContainerNode for each container child of a scope element, given a subtree reader
        /// for that element.
        /// </summary>
        internal static void ReadXml(this ContainerNodeCollection containers, XmlReader reader)
        {
            while (reader.Read())
            {
                // IsStartElement skips whitespace first, so the loop ends at the first end tag or
                // text, such as the closing scope tag. The scope element itself is the first start
                // element met and is passed over because its name is not container; an empty scope
                // element yields no containers.
                if (!reader.IsStartElement())
                    break;

                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == containerTag)
                        containers.Add(XmlTools.CreateFromReader<ContainerNode>(reader));
                }
            }
        }

        // (id attr)?
        // syst1Rule ([vgr.. ])?
        // syst2Rule ([vgr.. ])?
        internal static void ReadXml(this MappingCondition condition, XmlReader reader)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case mappingConditionTag:
                            if (reader.MoveToAttribute(idAttributeName))
                            {
                                // NOTE: do not call SetId here.
                                condition.Id = new Guid(reader.ReadContentAsString());
                            }
                            break;

                        case system1RuleTag:
                            // An empty system1Rule element, which the writer emits when no rule is
                            // set, leaves this connection's value rule untouched; otherwise the
                            // first child element becomes that rule.
                            if (!reader.IsEmptyElement &&
                                reader.Read() && reader.IsStartElement())
                            {
                                condition.ValueRule[condition.Parent.Connection1Id] =
                                    XmlTools.CreateFromReader<ValueGenerationRule>(reader);
                            }
                            break;
                        case system2RuleTag:
                            if (!reader.IsEmptyElement &&
                                reader.Read() && reader.IsStartElement())
                            {
                                condition.ValueRule[condition.Parent.Connection2Id] =
                                    XmlTools.CreateFromReader<ValueGenerationRule>(reader);
                            }
                            break;
                    }
                }
            }
        }
        #endregion

        #region Write members
        internal static void WriteXml(this MappingRule rule, XmlWriter writer)
        {
            writer.WriteStartElement(mappingRuleTag);
            writer.WriteAttributeString(idAttributeName, rule.Id.ToString("B"));

            // Conditions come before the scopes and filters here, which differs from the order
            // sketched above the reader; reading does not depend on it.
            foreach (MappingCondition condition in rule)
                WriteXml(condition, writer);

            // Scope and filter elements are written even when empty, so every written rule carries
            // all four.
            writer.WriteStartElement(scopeTag1);
            foreach (ContainerNode cont in rule.Containers[rule.Parent.Connection1Id])
                cont.WriteXml(writer);
            writer.WriteEndElement();

            writer.WriteStartElement(scopeTag2);
            foreach (ContainerNode cont in rule.Containers[rule.Parent.Connection2Id])
                cont.WriteXml(writer);
            writer.WriteEndElement();

            writer.WriteStartElement(filterTag1);
            rule.Filter[rule.Parent.Connection1Id].WriteXml(writer);
            writer.WriteEndElement();

            writer.WriteStartElement(filterTag2);
            rule.Filter[rule.Parent.Connection2Id].WriteXml(writer);
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        internal static void WriteXml(this MappingCondition condition, XmlWriter writer)
        {
            writer.WriteStartElement(mappingConditionTag);
            writer.WriteAttributeString(idAttributeName, condition.Id.ToString("B"));

            // Both system rule elements are always written; one is left empty when its connection
            // has no value rule, and the reader then skips it.
            writer.WriteStartElement(system1RuleTag);
            ValueGenerationRule ruleOne = condition.ValueRule[condition.Parent.Connection1Id];
            if (ruleOne != null)
                ruleOne.WriteXml(writer);
            writer.WriteEndElement();

            writer.WriteStartElement(system2RuleTag);
            ValueGenerationRule ruleTwo = condition.ValueRule[condition.Parent.Connection2Id];
            if (ruleTwo != null)
                ruleTwo.WriteXml(writer);
            writer.WriteEndElement();

            writer.WriteEndElement();
        }
        #endregion

        #region Private fields
        /// <summary>
        /// Tag and attribute names are shared by the readers and writers. The readers ignore names
        /// they do not match, so renaming a tag here stops XML written earlier from being read back
        /// into that part.
        /// </summary>
        private const string mappingRuleTag = "mappingRule";
        private const string mappingConditionTag = "mappingCondition";
        private const string system1RuleTag = "system1Rule";
        private const string system2RuleTag = "system2Rule";
        private const string idAttributeName = "id";

        private const string containerTag = "container";
        private const string scopeTag1 = "scope1";
        private const string filterTag1 = "filter1";
        private const string scopeTag2 = "scope2";
        private const string filterTag2 = "filter2";
        #endregion
    }
    #endregion
}
