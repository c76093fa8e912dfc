/*
 * Converts value-generation rules to and from XML, with one element per rule kind.
 * attributeValueRule carries srcAttrName, nullValueRule carries nothing, stringValueRule carries
 * value, scriptRule has a script child, and byRuleValueRule has a ruleEntries child that holds
 * serialized rule entries. The public ReadXml scans for a known rule tag, creates the matching
 * rule, and hands it with the reader and the ReadXml method group to XmlTools.ReadInOuterScope,
 * which binds the typed private overload. The public WriteXml switches on RuleType and calls the
 * typed writer. Each entry writes itself, and XmlTools.CreateFromReader reads the entries back.
 */
using System;
using System.Xml;

namespace JalneBex.Common.Configuration
{
    internal static class ValueGenerationRuleSerializer
    {
        /// <summary>
        /// Readers and writers share these names; changing one affects both directions, but files
        /// written earlier would no longer match.
        /// </summary>
        private const string attributeValueRuleTag = "attributeValueRule";
        private const string nullValueRuleTag = "nullValueRule";
        private const string byRuleValueRuleTag = "byRuleValueRule";
        private const string scriptRuleTag = "scriptRule";
        private const string stringValueRuleTag = "stringValueRule";
        private const string srcAttrNameAttributeName = "srcAttrName";
        private const string ruleEntriesTag = "ruleEntries";
        private const string scriptTag = "script";
        private const string valueAttributeName = "value";

        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        #region Read Xml

        /// <summary>
        /// If this method will be invoked for the invalid DOM position,
        /// then it will return null
        /// </summary>
        public static ValueGenerationRuleBase ReadXml(XmlReader reader)
        {
            // Stays null if no known rule element appears; ValueGenerationRule.ReadXml stores that
            // null, and the collection's ValidateItem later refuses it.
            ValueGenerationRuleBase result = null;

            // Each known rule element overwrites result, so when several appear the last one wins;
            // unknown elements are logged and the read goes on.
            while (reader.Read())
            {
                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case attributeValueRuleTag:
                            // Each case builds a rule with its constructor defaults before filling
                            // it, so missing attributes leave those defaults, for example an empty
                            // SourceAttributeName.
                            result = XmlTools.ReadInOuterScope<AttributeValueRule>(reader, new AttributeValueRule(), ReadXml);
                            break;

                        case nullValueRuleTag:
                            result = XmlTools.ReadInOuterScope<NullValueRule>(reader, new NullValueRule(), ReadXml);
                            break;

                        case byRuleValueRuleTag:
                            result = XmlTools.ReadInOuterScope<ByRuleValueRule>(reader, new ByRuleValueRule(), ReadXml);
                            break;

                        case scriptRuleTag:
                            result = XmlTools.ReadInOuterScope<ScriptRule>(reader, new ScriptRule(), ReadXml);
                            break;

                        case stringValueRuleTag:
                            result = XmlTools.ReadInOuterScope<StringValueRule>(reader, new StringValueRule(), ReadXml);
                            break;

                        default:
                            log.Warn("XmlNode '{0}' is unknown!", reader.Name);
                            break;
                    }
                }
            }

            return result;
        }

        private static void ReadXml(XmlReader reader, AttributeValueRule rule)
        {
            while (reader.Read())
            {
                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case attributeValueRuleTag:
                            // When srcAttrName is missing, the name keeps the empty string set by
                            // the constructor.
                            if (reader.MoveToAttribute(srcAttrNameAttributeName))
                            {
                                rule.SourceAttributeName = reader.ReadContentAsString();
                            }
                            break;

                        default:
                            log.Warn("XmlNode '{0}' is unknown!", reader.Name);
                            break;
                    }
                }
            }
        }

        private static void ReadXml(XmlReader reader, NullValueRule rule)
        {
            while (reader.Read())
            {
                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        // Listed so the rule's own tag is not logged as unknown; a null-value rule
                        // has nothing to read.
                        case nullValueRuleTag:
                            break;

                        default:
                            log.Warn("XmlNode '{0}' is unknown!", reader.Name);
                            break;
                    }
                }
            }
        }

        private static void ReadXml(XmlReader reader, ByRuleValueRule rule)
        {
            while (reader.Read())
            {
                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        // The outer tag carries no data; the entries live in the ruleEntries
                        // child.
                        case byRuleValueRuleTag:
                            break;

                        case ruleEntriesTag:
                            // An empty <ruleEntries/> has no closing tag, so without this check
                            // the Read below would step past it onto a following element, and the
                            // loop could treat that element as an entry. The writer produces this
                            // empty form when the rule has no entries.
                            if (!reader.IsEmptyElement)
                            {
                                // Moves from the ruleEntries start tag onto its first child node.
                                reader.Read();
                                // IsStartElement skips whitespace and comments through
                                // MoveToContent and ends the loop at the closing ruleEntries tag.
                                // Each CreateFromReader call must leave the reader past the entry
                                // it read, or this loop does not advance.
                                while (reader.IsStartElement())
                                {
                                    rule.RuleEntries.Add(XmlTools.CreateFromReader<RuleEntry>(reader));
                                }
                            }
                            break;

                        default:
                            log.Warn("XmlNode '{0}' is unknown!", reader.Name);
                            break;
                    }
                }
            }
        }

        private static void ReadXml(XmlReader reader, ScriptRule rule)
        {
            while (reader.Read())
            {
                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case scriptRuleTag:
                            break;

                        case scriptTag:
                            // ReadString returns the element's text content, joining text and
                            // CDATA up to the next markup; an empty script element gives an empty
                            // string.
                            rule.ScriptBody = reader.ReadString();
                            break;

                        default:
                            log.Warn("XmlNode '{0}' is unknown!", reader.Name);
                            break;
                    }
                }
            }
        }

        private static void ReadXml(XmlReader reader, StringValueRule rule)
        {
            while (reader.Read())
            {
                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case stringValueRuleTag:
                            // A missing value attribute leaves Value as the rule was constructed.
                            if (reader.MoveToAttribute(valueAttributeName))
                            {
                                rule.Value = reader.ReadContentAsString();
                            }
                            break;

                        default:
                            log.Warn("XmlNode '{0}' is unknown!", reader.Name);
                            break;
                    }
                }
            }
        }

        #endregion Read xml

        #region Write Xml

        public static void WriteXml(XmlWriter writer, ValueGenerationRuleBase rule)
        {
            // A null rule throws NullReferenceException here, and a RuleType with no case throws
            // InvalidOperationException. A new rule kind needs a case both here and in ReadXml.
            switch (rule.RuleType)
            {
                case ValueGenerationRuleType.AttributeValue:
                    WriteXml(writer, rule as AttributeValueRule);
                    break;

                case ValueGenerationRuleType.NullValue:
                    WriteXml(writer, rule as NullValueRule);
                    break;

                case ValueGenerationRuleType.Rule:
                    WriteXml(writer, rule as ByRuleValueRule);
                    break;

                case ValueGenerationRuleType.Script:
                    WriteXml(writer, rule as ScriptRule);
                    break;

                case ValueGenerationRuleType.StringValue:
                    WriteXml(writer, rule as StringValueRule);
                    break;

                default:
                    throw new InvalidOperationException("Unknown rule type");
            }
        }

        private static void WriteXml(XmlWriter writer, AttributeValueRule rule)
        {
            writer.WriteStartElement(attributeValueRuleTag);
            writer.WriteAttributeString(srcAttrNameAttributeName, rule.SourceAttributeName);
            writer.WriteEndElement();
        }

        private static void WriteXml(XmlWriter writer, NullValueRule rule)
        {
            writer.WriteStartElement(nullValueRuleTag);
            writer.WriteEndElement();
        }

        private static void WriteXml(XmlWriter writer, ByRuleValueRule rule)
        {
            writer.WriteStartElement(byRuleValueRuleTag);

            // The ruleEntries wrapper is written even when there are no entries, which gives the
            // empty form that the reader's IsEmptyElement check handles.
            writer.WriteStartElement(ruleEntriesTag);

            foreach (RuleEntry entry in rule.RuleEntries)
            {
                // Each entry writes its own element inside ruleEntries, and the reader rebuilds
                // them one at a time with XmlTools.CreateFromReader<RuleEntry>.
                entry.WriteXml(writer);
            }

            writer.WriteEndElement(); // ruleEntriesTag

            writer.WriteEndElement(); // byRuleValueRuleTag
        }

        private static void WriteXml(XmlWriter writer, ScriptRule rule)
        {
            writer.WriteStartElement(scriptRuleTag);

            // WriteElementString escapes characters such as < and & in the script, and ReadString
            // in the reader returns them unescaped.
            writer.WriteElementString(scriptTag, rule.ScriptBody);

            writer.WriteEndElement();
        }

        private static void WriteXml(XmlWriter writer, StringValueRule rule)
        {
            writer.WriteStartElement(stringValueRuleTag);
            // Mirrors the reader, which looks only at the value attribute of stringValueRule.
            writer.WriteAttributeString(valueAttributeName, rule.Value);
            writer.WriteEndElement();
        }

        #endregion Write Xml
    }
}
