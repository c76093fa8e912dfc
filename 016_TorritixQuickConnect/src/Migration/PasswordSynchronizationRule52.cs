/*
 * Stores one password synchronization rule and round-trips it through XML as a pwd-sync-rule
 * element with one child element per property. WriteXml writes every scalar, but writes the
 * attribute rules only when there are any. ReadXml first skips ahead to pwd-sync-rule and then
 * matches child elements by name, keeping defaults for anything absent.
 */
using System;
using System.Xml;

using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.Migration
{
    public class PasswordSynchronizationRule52 : IdentifiedConfigurationObject<PasswordSynchronizationRule52>
    {
        /// <summary>
        /// Zero retries is the value treated as infinite. ReadXml falls back to it when the
        /// retry-count text is not an integer.
        /// </summary>
        public const int InfiniteRetryCount = 0;
        private readonly AttributeGenerationRuleCollection attributeRules = new AttributeGenerationRuleCollection();

        public Guid SourceConnectionId { get; set; }

        public Guid TargetConnectionId { get; set; }

        public string SourceObjectType { get; set; }

        public string TargetObjectType { get; set; }

        public Guid LinkedConnectionsPairId { get; set; }

        public Guid LinkedObjectTypesPairId { get; set; }

        public string ScriptText { get; set; }

        public int RetryCount { get; set; }

        public AttributeGenerationRuleCollection AttributeRules
        {
            get { return this.attributeRules; }
        }

        /// <summary>
        /// A new rule gets a fresh Guid, which ReadXml replaces when a rule-id element is present.
        /// </summary>
        public PasswordSynchronizationRule52() : this(Guid.NewGuid())
        {
        }

        public PasswordSynchronizationRule52(Guid id)
            : base(id)
        {
        }

        public override void ReadXml(XmlReader reader)
        {
            // If no pwd-sync-rule element follows, ReadToFollowing returns false and nothing is
            // set. Otherwise the loop reads every later element until the reader ends, not only
            // those inside the rule.
            if (reader.ReadToFollowing("pwd-sync-rule"))
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "rule-id")
                        {
                            // Guid values use the braced form that WriteXml writes, and malformed
                            // text throws FormatException.
                            Id = new Guid(reader.ReadString());
                        }
                        else if (reader.Name == "source-connection-id")
                        {
                            SourceConnectionId = new Guid(reader.ReadString());
                        }
                        else if (reader.Name == "target-connection-id")
                        {
                            TargetConnectionId = new Guid(reader.ReadString());
                        }
                        else if (reader.Name == "source-object-type")
                        {
                            SourceObjectType = reader.ReadString();
                        }
                        else if (reader.Name == "target-object-type")
                        {
                            TargetObjectType = reader.ReadString();
                        }
                        else if (reader.Name == "linked-connection-pair-id")
                        {
                            LinkedConnectionsPairId = new Guid(reader.ReadString());
                        }
                        else if (reader.Name == "linked-types-pair-id")
                        {
                            LinkedObjectTypesPairId = new Guid(reader.ReadString());
                        }
                        else if (reader.Name == "script-text")
                        {
                            ScriptText = reader.ReadString();
                        }
                        else if (reader.Name == "retry-count")
                        {
                            // If this is an old migration file with values that it shouldn't have, just set the retries to infinite
                            RetryCount = InfiniteRetryCount;
                            // Example: "5" yields 5, while "abc" or an empty element leaves
                            // RetryCount at 0. Negative text such as "-1" parses and is kept as
                            // is.
                            int retriesIn = 0;

                            if (Int32.TryParse(reader.ReadString(), out retriesIn))
                            {
                                RetryCount = retriesIn;
                            }
                        }
                        else if (reader.Name == "attributeRules" && !reader.IsEmptyElement)
                        {
                            // Read steps to the first child, and rules are parsed until a
                            // non-start node. Each parse must therefore move the reader past its
                            // element.
                            reader.Read();
                            while (reader.IsStartElement())
                            {
                                AttributeRules.Add(XmlTools.CreateFromReader<AttributeGenerationRule>(reader));
                            }
                        }
                    }
                }
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("pwd-sync-rule");

            writer.WriteElementString("rule-id", Id.ToString("B"));
            writer.WriteElementString("source-connection-id", SourceConnectionId.ToString("B"));
            writer.WriteElementString("target-connection-id", TargetConnectionId.ToString("B"));
            writer.WriteElementString("source-object-type", SourceObjectType);
            writer.WriteElementString("target-object-type", TargetObjectType);
            writer.WriteElementString("linked-connection-pair-id", LinkedConnectionsPairId.ToString("B"));
            writer.WriteElementString("linked-types-pair-id", LinkedObjectTypesPairId.ToString("B"));
            writer.WriteElementString("script-text", ScriptText);
            // RetryCount is written as plain integer text, so the integer parse in ReadXml reads
            // it back.
            writer.WriteElementString("retry-count", RetryCount.ToString());

            // The attributeRules wrapper is written only when rules exist. On read, its absence
            // simply leaves the collection empty.
            if (attributeRules.Count != 0)
            {
                writer.WriteStartElement("attributeRules");
                foreach (var rule in attributeRules)
                {
                    rule.WriteXml(writer);
                }
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }
    }
}
