using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    using System;
    using System.Xml;

    /// <summary>
    /// Reads and writes the two rule entry kinds as XML elements; element and attribute names below
    /// are the stored format, so renaming any of them stops existing configuration from loading.
    /// </summary>
    internal static class RuleEntrySerializer
    {
        /// <summary>
        /// String constants
        /// </summary>
        private const string textRuleEntryTag = "textRuleEntry";
        private const string attributeRuleEntryTag = "attributeRuleEntry";
        private const string valueAttributeName = "value";
        private const string attributeAttributeName = "attribute";
        private const string cutValueAttributeName = "cutValue";
        private const string fromPositionAttributeName = "fromPosition";
        private const string toPositionAttributeName = "toPosition";
        private const string padRightAttributeName = "padRight";
        private const string paddingCharAttributeName = "paddingChar";
        private const string trimAttributeName = "trim";
        private const string changeCapitalizationAttributeName = "changeCapitalization";
        private const string capitalizationAttributeName = "capitalization";

        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        #region Read Xml

        /// <summary>
        /// If this method will be invoked for the invalid DOM position,
        /// then it will return null
        /// </summary>
        public static RuleEntryBase ReadXml(XmlReader reader)
        {
            // Stays null when no known element is found; if several known elements follow, the
            // last one read wins.
            RuleEntryBase result = null;
            while (reader.Read())
            {
                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case textRuleEntryTag:
                            // The element name picks the concrete type, and a fresh instance is
                            // filled by the matching private overload below.
                            result = XmlTools.ReadInOuterScope<TextRuleEntry>(reader, new TextRuleEntry(), ReadXml);
                            break;

                        case attributeRuleEntryTag:
                            result = XmlTools.ReadInOuterScope<AttributeRuleEntry>(reader, new AttributeRuleEntry(), ReadXml);
                            break;

                        default:
                            // Unknown elements are logged and skipped rather than failing, so the
                            // rest of the document still loads.
                            log.Warn("XmlNode '{0}' is unknown!", reader.Name);
                            break;
                    }
                }
            }

            return result;
        }

        private static void ReadXml(XmlReader reader, TextRuleEntry ruleEntry)
        {
            while (reader.Read())
            {
                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case textRuleEntryTag:
                            // A missing value attribute leaves the entry's default Value in place.
                            if (reader.MoveToAttribute(valueAttributeName))
                            {
                                ruleEntry.Value = reader.ReadContentAsString();
                            }
                            break;

                        default:
                            log.Warn("XmlNode '{0}' is unknown!", reader.Name);
                            break;
                    }
                }
            }
        }

        private static void ReadXml(XmlReader reader, AttributeRuleEntry ruleEntry)
        {
            while (reader.Read())
            {
                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case attributeRuleEntryTag:
                            // Every attribute is optional on read; each one absent keeps the
                            // property's default, so partial or older XML still loads.
                            if (reader.MoveToAttribute(attributeAttributeName))
                            {
                                ruleEntry.AttributeName = reader.ReadContentAsString();
                            }

                            if (reader.MoveToAttribute(cutValueAttributeName))
                            {
                                // ReadContentAsBoolean and ReadContentAsInt throw on text that is
                                // not valid XML Schema boolean or int, such as "yes" or "1.5".
                                ruleEntry.CutAttributeValue = reader.ReadContentAsBoolean();
                            }

                            if (reader.MoveToAttribute(fromPositionAttributeName))
                            {
                                ruleEntry.FromPosition = reader.ReadContentAsInt();
                            }

                            if (reader.MoveToAttribute(toPositionAttributeName))
                            {
                                ruleEntry.ToPosition = reader.ReadContentAsInt();
                            }

                            if (reader.MoveToAttribute(padRightAttributeName))
                            {
                                ruleEntry.PadRight = reader.ReadContentAsBoolean();
                            }

                            if (reader.MoveToAttribute(paddingCharAttributeName))
                            {
                                // XmlConvert.ToChar throws unless the text is exactly one
                                // character, so an empty or multi-character paddingChar fails the
                                // whole read.
                                ruleEntry.PaddingChar = System.Xml.XmlConvert.ToChar(reader.ReadContentAsString());
                            }

                            if (reader.MoveToAttribute(trimAttributeName))
                            {
                                ruleEntry.TrimAttributeValue = reader.ReadContentAsBoolean();
                            }

                            if (reader.MoveToAttribute(changeCapitalizationAttributeName))
                            {
                                ruleEntry.ChangeCapitalization = reader.ReadContentAsBoolean();
                            }

                            if (reader.MoveToAttribute(capitalizationAttributeName))
                            {
                                string capitalizationRule = reader.ReadContentAsString();
                                // Enum.Parse is case-sensitive here and throws for a name that is
                                // not a Case member; the writer stores the member name, so a
                                // renamed Case member breaks saved files.
                                ruleEntry.ChangeCapitalizationTo = (Case)Enum.Parse(typeof(Case), capitalizationRule);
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

        public static void WriteXml(XmlWriter writer, RuleEntryBase ruleEntry)
        {
            // Dispatches on Type rather than the runtime class; the cast yields null if the two
            // disagree.
            switch (ruleEntry.Type)
            {
                case RuleEntryType.Text:
                    WriteXml(writer, ruleEntry as TextRuleEntry);
                    break;

                case RuleEntryType.Attribute:
                    WriteXml(writer, ruleEntry as AttributeRuleEntry);
                    break;

                default:
                    // Only text and attribute entries have an XML form, so any other type cannot
                    // be saved.
                    throw new InvalidOperationException("Unknown rule entry type");
            }
        }

        private static void WriteXml(XmlWriter writer, TextRuleEntry ruleEntry)
        {
            writer.WriteStartElement(textRuleEntryTag);
            writer.WriteAttributeString(valueAttributeName, ruleEntry.Value);
            writer.WriteEndElement();
        }

        private static void WriteXml(XmlWriter writer, AttributeRuleEntry ruleEntry)
        {
            writer.WriteStartElement(attributeRuleEntryTag);

            // All attributes are always written, even default ones, so a reload restores every
            // setting explicitly.
            writer.WriteAttributeString(attributeAttributeName, ruleEntry.AttributeName);
            writer.WriteAttributeString(cutValueAttributeName, XmlConvert.ToString(ruleEntry.CutAttributeValue));
            writer.WriteAttributeString(fromPositionAttributeName, XmlConvert.ToString(ruleEntry.FromPosition));
            writer.WriteAttributeString(toPositionAttributeName, XmlConvert.ToString(ruleEntry.ToPosition));
            writer.WriteAttributeString(padRightAttributeName, XmlConvert.ToString(ruleEntry.PadRight));
            writer.WriteAttributeString(paddingCharAttributeName, XmlConvert.ToString(ruleEntry.PaddingChar));
            writer.WriteAttributeString(trimAttributeName, XmlConvert.ToString(ruleEntry.TrimAttributeValue));
            writer.WriteAttributeString(changeCapitalizationAttributeName, XmlConvert.ToString(ruleEntry.ChangeCapitalization));
            // Written as the enum member name, which ReadXml parses back with Enum.Parse.
            writer.WriteAttributeString(capitalizationAttributeName, ruleEntry.ChangeCapitalizationTo.ToString());

            writer.WriteEndElement();
        }

        #endregion Write Xml
    }
}
