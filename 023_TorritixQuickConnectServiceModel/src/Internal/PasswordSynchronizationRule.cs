using System;
using System.Xml;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    using UnifiedConnectorModel.Internal;

    /// <summary>
    /// Rule for password synchronzation between 2 connected systems
    /// </summary>
    public class PasswordSynchronizationRule : IdentifiedConfigurationObject<PasswordSynchronizationRule>
    {
        /// <summary>
        /// A RetryCount of zero means retry without limit, not no retries; it is also the value
        /// used when retry-count cannot be parsed.
        /// </summary>
        public const int InfiniteRetryCount = 0;

        public Guid SourceConnectionId { set; get; }
        public Guid TargetConnectionId { set; get; }
        public string SourceObjectType { set; get; }
        public string TargetObjectType { set; get; }
        public Guid LinkedConnectionsPairId { set; get; }
        public Guid LinkedObjectTypesPairId { set; get; }

        // amount of retry attempts that will be performed
        // if password synchronization fails for a user
        public int RetryCount { set; get; }

        public ExtensionCommand PasswordTransformationExtension { get; set; }
        public bool RunPasswordTransformationExtension { set; get; }

        /// <summary>
        /// Gets the attribute rules
        /// </summary>
        public AttributeGenerationRuleCollection AttributeRules { get { return attributeRules; } }

        /// <summary>
        /// Creates a blank PasswordSynchronizationRule instance with a new unique ID
        /// </summary>
        public PasswordSynchronizationRule()
            : this(Guid.NewGuid())
        { }

        /// <summary>
        /// Creates a blank PasswordSynchronizationRule instance with the specified unique ID
        /// </summary>
        public PasswordSynchronizationRule(Guid id)
            : base(id)
        { }

        /// <summary>
        /// Overriden ReadXml method for ConfigurationObject
        /// </summary>
        public override void ReadXml(XmlReader reader)
        {
            // Skips forward to the rule element; if the reader has none, the rule keeps its
            // defaults and nothing is read.
            if (!reader.ReadToFollowing("pwd-sync-rule"))
                return;

            // Reads until the reader ends, so the caller should pass a reader scoped to this rule;
            // nested elements with the same names would overwrite these fields.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // Retrieve the PasswordSynchronizationRule
                    // Unique identifier of the "Password synchronization" rule
                    if (reader.Name == "rule-id")
                        Id = new Guid(reader.ReadString());

                    // Id of the source connection
                    else if (reader.Name == "source-connection-id")
                        SourceConnectionId = new Guid(reader.ReadString());

                    // Id of the target connection
                    else if (reader.Name == "target-connection-id")
                        TargetConnectionId = new Guid(reader.ReadString());

                    // Body of the source object
                    else if (reader.Name == "source-object-type")
                        SourceObjectType = reader.ReadString();

                    // Body of the target object
                    else if (reader.Name == "target-object-type")
                        TargetObjectType = reader.ReadString();

                    // Unique identifier of the connections namespace
                    else if (reader.Name == "linked-connection-pair-id")
                        LinkedConnectionsPairId = new Guid(reader.ReadString());

                    // Unique identifier of the reference types namespace
                    else if (reader.Name == "linked-types-pair-id")
                        LinkedObjectTypesPairId = new Guid(reader.ReadString());

                    // Number of retry attempts
                    else if (reader.Name == "retry-count")
                        RetryCount = ConfigurationUtils.TryParse<int>(reader.ReadString(), int.TryParse, InfiniteRetryCount);

                    else if (reader.Name == "attributeRules")
                    {
                        // An empty attributeRules element contains no rules, and reading into it
                        // would move past its parent.
                        if (!reader.IsEmptyElement)
                        {
                            reader.Read();

                            // Rules are read while start elements follow, so the loop ends at the
                            // closing attributeRules tag.
                            while (reader.IsStartElement())
                                attributeRules.Add(XmlTools.CreateFromReader<AttributeGenerationRule>(reader));
                        }
                    }

                    else if (reader.Name == "passwordTransformationExtension")
                    {
                        PasswordTransformationExtension = ExtensionSerializer.ReadXml(reader, false);
                    }

                    else if (reader.Name == "run-passwordTransformationExtension")
                    {
                        RunPasswordTransformationExtension = ConfigurationUtils.TryParse<bool>(reader.ReadString(), bool.TryParse, false);
                    }
                }
            }
        }

        /// <summary>
        /// Overriden WriteXml method for ConfigurationObject
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("pwd-sync-rule");

            // Unique identifier of the rule
            writer.WriteElementString("rule-id", Id.ToString("B"));

            // Id of the source connection
            writer.WriteElementString("source-connection-id", SourceConnectionId.ToString("B"));

            // Id of the target connection
            writer.WriteElementString("target-connection-id", TargetConnectionId.ToString("B"));

            // Body of the source object
            writer.WriteElementString("source-object-type", SourceObjectType);

            // Body of the target object
            writer.WriteElementString("target-object-type", TargetObjectType);

            // Unique identifier of the connections namespace
            writer.WriteElementString("linked-connection-pair-id", LinkedConnectionsPairId.ToString("B"));

            // Unique identifier of the reference types namespace
            writer.WriteElementString("linked-types-pair-id", LinkedObjectTypesPairId.ToString("B"));

            // amount of retry attempts that will be performed
            // if password synchronization fails for a user
            writer.WriteElementString("retry-count", RetryCount.ToString());

            // attributeRules and passwordTransformationExtension are written only when present;
            // the reader leaves them at their defaults when they are absent.
            if (attributeRules.Count > 0)
            {
                writer.WriteStartElement("attributeRules");
                foreach (AttributeGenerationRule rule in attributeRules)
                    rule.WriteXml(writer);
                writer.WriteEndElement();
            }

            if (PasswordTransformationExtension != null)
            {
                writer.WriteStartElement("passwordTransformationExtension");
                ExtensionSerializer.WriteXml(writer, PasswordTransformationExtension);
                writer.WriteEndElement();
            }

            // bool.ToString writes "True" or "False", which bool.TryParse reads back without
            // regard to case.
            writer.WriteElementString("run-passwordTransformationExtension", RunPasswordTransformationExtension.ToString());

            writer.WriteEndElement();
        }

        private readonly AttributeGenerationRuleCollection attributeRules = new AttributeGenerationRuleCollection();
    }
}
