/*
 * Reads and writes legacy value generation rules, of which only the script rule is recognized.
 * Reading dispatches on the current element's name and fills a ScriptRule52 from its script child.
 * Writing dispatches on RuleType and emits scriptRule with a script child, which is the shape
 * reading expects.
 */
using System;
using System.IO;
using System.Xml;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.Migration
{
    internal static class ValueGenerationRuleSerializer52
    {
        public const string scriptRuleTag = "scriptRule";
        private const string scriptTag = "script";

        /// <summary>
        /// Parses an XML value generation rule and returns the corresponding ValueGenerationRuleBase.
        /// </summary>
        /// <param name="xmlString">An XML containing the rule definition</param>
        /// <returns>a ValueGenerationRuleBase</returns>
        public static ValueGenerationRuleBase52 ReadXmlString(string xmlString)
        {
            // Wraps the string in a reader that is disposed when ReadXml returns.
            using (var reader = XmlReader.Create(new StringReader(xmlString)))
            {
                return ReadXml(reader);
            }
        }

        /// <summary>
        /// Parses an XML value generation rule and returns the corresponding ValueGenerationRuleBase.
        /// </summary>
        /// <param name="reader">A reader positioned at the rule to parse</param>
        /// <returns>a ValueGenerationRuleBase</returns>
        public static ValueGenerationRuleBase52 ReadXml(XmlReader reader)
        {
            // Returns null when the reader is not on an element or the element is not scriptRule,
            // so callers must handle a null rule.
            ValueGenerationRuleBase52 rule = null;

            if (reader.NodeType == XmlNodeType.Element)
            {
                switch (reader.Name)
                {
                    case scriptRuleTag:
                        rule = XmlTools.ReadInOuterScope(reader, new ScriptRule52(), ReadXml);
                        break;
                }
            }

            return rule;
        }

        /// <summary>
        /// Reads until the reader ends and sets ScriptBody from each script element, so the last
        /// one wins. Other elements are ignored.
        /// </summary>
        private static void ReadXml(XmlReader reader, ScriptRule52 rule)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case scriptTag:
                            rule.ScriptBody = reader.ReadString();
                            break;
                    }
                }
            }
        }

        public static void WriteXml(XmlWriter writer, ValueGenerationRuleBase52 rule)
        {
            // Only the Script type is written. Any other RuleType throws
            // InvalidOperationException.
            switch (rule.RuleType)
            {
                case ValueGenerationRuleType52.Script:
                    WriteXml(writer, rule as ScriptRule52);
                    break;
                default:
                    throw new InvalidOperationException("Unknown rule type");
            }
        }

        private static void WriteXml(XmlWriter writer, ScriptRule52 rule)
        {
            writer.WriteStartElement(scriptRuleTag);
            writer.WriteElementString(scriptTag, rule.ScriptBody);
            writer.WriteEndElement();
        }
    }
}
