using System;
using System.Xml;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Reads and writes value generation rules, one element per rule kind. ReadRule is the hook
    /// for a serializer that reads further kinds.
    /// </summary>
    public class DefaultValueGenerationRuleSerializer : IValueGenerationRuleSerializer
    {
        private const string attributeValueRuleTag = "attributeValueRule";
        private const string nullValueRuleTag = "nullValueRule";
        private const string byRuleValueRuleTag = "byRuleValueRule";
        private const string stringValueRuleTag = "stringValueRule";
        private const string extensionRuleTag = "extensionRule";
        private const string parentObjectRuleTag = "parentObjectRule";
        private const string mergeValueRuleTag = "mergeValueRule";
        private const string ruleEntriesTag = "ruleEntries";
        private const string objectRuleTag = "objectRule";
        private const string extensionTag = "extension";

        private const string srcAttrNameAttributeName = "srcAttrName";
        private const string valueAttributeName = "value";
        private const string useMVValuesAttributeName = "useMVValues";
        private const string cutValueAttributeName = "cutValue";
        private const string fromPositionAttributeName = "fromPosition";
        private const string toPositionAttributeName = "toPosition";
        private const string padRightAttributeName = "padRight";
        private const string paddingCharAttributeName = "paddingChar";
        private const string trimAttributeName = "trim";
        private const string changeCapitalizationAttributeName = "changeCapitalization";
        private const string capitalizationAttributeName = "capitalization";
        private const string mergeMethodAttributeName = "mergeMethod";

        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns the last rule found in the reader, or null when there is none.
        /// </summary>
        public ValueGenerationRuleBase ReadXml(XmlReader reader)
        {
            ValueGenerationRuleBase result = null;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    var rule = ReadRule(reader);
                    if (rule != null)
                    {
                        result = rule;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the rule element the reader stands on; null for an element that is no rule.
        /// </summary>
        protected virtual ValueGenerationRuleBase ReadRule(XmlReader reader)
        {
            switch (reader.Name)
            {
                case attributeValueRuleTag:
                    return XmlTools.ReadInOuterScope(reader, new AttributeValueRule(), ReadAttributeValueRule);
                case nullValueRuleTag:
                    return XmlTools.ReadInOuterScope(reader, new NullValueRule(), (r, rule) => { });
                case byRuleValueRuleTag:
                    return XmlTools.ReadInOuterScope(reader, new ByRuleValueRule(), ReadByRuleValueRule);
                case stringValueRuleTag:
                    var stringRule = new StringValueRule();
                    stringRule.Value = reader.GetAttribute(valueAttributeName);
                    return XmlTools.ReadInOuterScope(reader, stringRule, (r, rule) => { });
                case extensionRuleTag:
                    return XmlTools.ReadInOuterScope(reader, new ExtensionRule(), ReadExtensionRule);
                case parentObjectRuleTag:
                    return XmlTools.ReadInOuterScope(reader, new ParentObjectRule(), (r, rule) => { });
                case mergeValueRuleTag:
                    var mergeRule = new MergeValueRule();
                    mergeRule.SourceAttributeName = reader.GetAttribute(srcAttrNameAttributeName) ?? string.Empty;
                    string method = reader.GetAttribute(mergeMethodAttributeName);
                    if (method != null)
                    {
                        mergeRule.MethodToMerge = (MergeMethod)Enum.Parse(typeof(MergeMethod), method);
                    }
                    return XmlTools.ReadInOuterScope(reader, mergeRule, (r, rule) => { });
                default:
                    log.Warn("XmlNode '{0}' is unknown!", reader.Name);
                    return null;
            }
        }

        private static void ReadAttributeValueRule(XmlReader reader, AttributeValueRule rule)
        {
            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element)
                    continue;

                switch (reader.Name)
                {
                    case attributeValueRuleTag:
                        if (reader.MoveToAttribute(srcAttrNameAttributeName))
                            rule.SourceAttributeName = reader.ReadContentAsString();
                        if (reader.MoveToAttribute(useMVValuesAttributeName))
                            rule.UseMVAttributeValues = (UseMVAttributeValues)Enum.Parse(typeof(UseMVAttributeValues), reader.ReadContentAsString());
                        if (reader.MoveToAttribute(cutValueAttributeName))
                            rule.CutAttributeValue = reader.ReadContentAsBoolean();
                        if (reader.MoveToAttribute(fromPositionAttributeName))
                            rule.FromPosition = reader.ReadContentAsInt();
                        if (reader.MoveToAttribute(toPositionAttributeName))
                            rule.ToPosition = reader.ReadContentAsInt();
                        if (reader.MoveToAttribute(padRightAttributeName))
                            rule.PadRight = reader.ReadContentAsBoolean();
                        if (reader.MoveToAttribute(paddingCharAttributeName))
                            rule.PaddingChar = XmlConvert.ToChar(reader.ReadContentAsString());
                        if (reader.MoveToAttribute(trimAttributeName))
                            rule.TrimAttributeValue = reader.ReadContentAsBoolean();
                        if (reader.MoveToAttribute(changeCapitalizationAttributeName))
                            rule.ChangeCapitalization = reader.ReadContentAsBoolean();
                        if (reader.MoveToAttribute(capitalizationAttributeName))
                            rule.ChangeCapitalizationTo = (Case)Enum.Parse(typeof(Case), reader.ReadContentAsString());
                        break;
                    case objectRuleTag:
                        rule.ObjectRule = reader.CreateFromReader<ObjectRule>(false);
                        break;
                }
            }
        }

        private static void ReadByRuleValueRule(XmlReader reader, ByRuleValueRule rule)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == ruleEntriesTag && !reader.IsEmptyElement)
                {
                    reader.Read();
                    while (reader.IsStartElement())
                    {
                        rule.RuleEntries.Add(XmlTools.CreateFromReader<RuleEntry>(reader));
                    }
                }
            }
        }

        private static void ReadExtensionRule(XmlReader reader, ExtensionRule rule)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == extensionTag)
                {
                    rule.Extension = ExtensionSerializer.ReadXml(reader, false);
                }
            }
        }

        public void WriteXml(XmlWriter writer, ValueGenerationRuleBase rule)
        {
            switch (rule.RuleType)
            {
                case ValueGenerationRuleType.AttributeValue:
                    WriteAttributeValueRule(writer, (AttributeValueRule)rule);
                    break;

                case ValueGenerationRuleType.NullValue:
                    writer.WriteStartElement(nullValueRuleTag);
                    writer.WriteEndElement();
                    break;

                case ValueGenerationRuleType.Rule:
                    writer.WriteStartElement(byRuleValueRuleTag);
                    writer.WriteStartElement(ruleEntriesTag);
                    foreach (RuleEntry entry in ((ByRuleValueRule)rule).RuleEntries)
                    {
                        entry.WriteXml(writer);
                    }
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    break;

                case ValueGenerationRuleType.StringValue:
                    writer.WriteStartElement(stringValueRuleTag);
                    writer.WriteAttributeString(valueAttributeName, ((StringValueRule)rule).Value);
                    writer.WriteEndElement();
                    break;

                case ValueGenerationRuleType.Extension:
                    writer.WriteStartElement(extensionRuleTag);
                    var extension = ((ExtensionRule)rule).Extension;
                    if (extension != null)
                    {
                        ExtensionSerializer.WriteXml(writer, extension);
                    }
                    writer.WriteEndElement();
                    break;

                case ValueGenerationRuleType.ParentObject:
                    writer.WriteStartElement(parentObjectRuleTag);
                    writer.WriteEndElement();
                    break;

                case ValueGenerationRuleType.MergeRule:
                    var mergeRule = (MergeValueRule)rule;
                    writer.WriteStartElement(mergeValueRuleTag);
                    writer.WriteAttributeString(srcAttrNameAttributeName, mergeRule.SourceAttributeName);
                    writer.WriteAttributeString(mergeMethodAttributeName, mergeRule.MethodToMerge.ToString());
                    writer.WriteEndElement();
                    break;

                default:
                    throw new InvalidOperationException("Unknown rule type");
            }
        }

        private static void WriteAttributeValueRule(XmlWriter writer, AttributeValueRule rule)
        {
            writer.WriteStartElement(attributeValueRuleTag);
            writer.WriteAttributeString(srcAttrNameAttributeName, rule.SourceAttributeName);
            writer.WriteAttributeString(useMVValuesAttributeName, rule.UseMVAttributeValues.ToString());
            if (rule.HaveOptions())
            {
                writer.WriteAttributeString(cutValueAttributeName, XmlConvert.ToString(rule.CutAttributeValue));
                writer.WriteAttributeString(fromPositionAttributeName, XmlConvert.ToString(rule.FromPosition));
                writer.WriteAttributeString(toPositionAttributeName, XmlConvert.ToString(rule.ToPosition));
                writer.WriteAttributeString(padRightAttributeName, XmlConvert.ToString(rule.PadRight));
                writer.WriteAttributeString(paddingCharAttributeName, XmlConvert.ToString(rule.PaddingChar));
                writer.WriteAttributeString(trimAttributeName, XmlConvert.ToString(rule.TrimAttributeValue));
                writer.WriteAttributeString(changeCapitalizationAttributeName, XmlConvert.ToString(rule.ChangeCapitalization));
                writer.WriteAttributeString(capitalizationAttributeName, rule.ChangeCapitalizationTo.ToString());
            }
            if (rule.ObjectRule != null)
            {
                rule.ObjectRule.WriteXml(writer);
            }
            writer.WriteEndElement();
        }
    }
}
