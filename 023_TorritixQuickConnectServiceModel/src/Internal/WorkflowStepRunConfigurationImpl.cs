/*
 * Carries everything a workflow step run needs: the step definition, the connections pair, both
 * connections, both connector configurations, and per-object-type attribute dictionaries for each
 * side. Lookups by connection id go through IsSourceSide, which compares the id against the step's
 * source and target connection ids, so StepConfig must be set before any of them is called. The
 * class writes itself to XML as one wrapper element, with a child element for each configured part
 * and one element per dictionary entry. ReadXml scans for those elements by name to rebuild it.
 * Dictionary keys are object type names compared case-insensitively.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    public class WorkflowStepRunConfigurationImpl : IWorkflowStepRunConfiguration, ISyncRunConfiguration, IXmlSerializable
    {
        /// <summary>
        /// All four dictionaries start empty with case-insensitive keys, so ReadXml can add entries
        /// directly. The configuration parts stay null until they are set.
        /// </summary>
        public WorkflowStepRunConfigurationImpl()
        {
            SourceUsedAttributes = new Dictionary<string, AttributeSchemaCollection>(StringComparer.OrdinalIgnoreCase);
            TargetUsedAttributes = new Dictionary<string, AttributeSchemaCollection>(StringComparer.OrdinalIgnoreCase);

            SourceAttributesForImport = new Dictionary<string, QcAttributeNameCollection>(StringComparer.OrdinalIgnoreCase);
            TargetAttributesForImport = new Dictionary<string, QcAttributeNameCollection>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Copy constructor. The configuration objects are shared by reference with the source,
        /// while the four dictionaries are new instances holding the same entries, so adding or
        /// removing keys here does not touch the source. Each source dictionary must be non-null.
        /// If a source dictionary holds keys that differ only by case, the copy throws, because the
        /// new comparer treats those keys as duplicates.
        /// </summary>
        public WorkflowStepRunConfigurationImpl(IWorkflowStepRunConfiguration from)
        {
            StepConfig = from.StepConfig;
            ConnectionsPairConfiguration = from.ConnectionsPairConfiguration;
            SourceConnection = from.SourceConnection;
            TargetConnection = from.TargetConnection;
            SourceConnectorConfig = from.SourceConnectorConfig;
            TargetConnectorConfig = from.TargetConnectorConfig;

            SourceUsedAttributes = new Dictionary<string, AttributeSchemaCollection>(from.SourceUsedAttributes, StringComparer.OrdinalIgnoreCase);
            TargetUsedAttributes = new Dictionary<string, AttributeSchemaCollection>(from.TargetUsedAttributes, StringComparer.OrdinalIgnoreCase);

            SourceAttributesForImport = new Dictionary<string, QcAttributeNameCollection>(from.SourceAttributesForImport, StringComparer.OrdinalIgnoreCase);
            TargetAttributesForImport = new Dictionary<string, QcAttributeNameCollection>(from.TargetAttributesForImport, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Element and attribute names shared by WriteXml and ReadXml. Renaming one changes the
        /// written format, and XML written with the old name would no longer be read back.
        /// </summary>
        private const string workflowStepRunConfigTag = "workflowStepRunConfig";
        private const string stepConfigTag = "stepConfig";
        private const string connectionsPairTag = "connectionsPair";
        private const string sourceConnectionTag = "sourceConnection";
        private const string targetConnectionTag = "targetConnection";
        private const string sourceConnectorConfigTag = "sourceConnectorConfig";
        private const string targetConnectorConfigTag = "targetConnectorConfig";
        private const string sourceUsedAttrsTag = "sourceUsedAttrs";
        private const string targetUsedAttrsTag = "targetUsedAttrs";
        private const string sourceAttrsForImportTag = "sourceAttrsForImport";
        private const string targetAttrsForImportTag = "targetAttrsForImport";
        private const string objectTypeAttrName = "objectType";

        #region IWorkflowStepRunConfiguration Members

        public WorkflowStep StepConfig { get; set; }

        public LinkedConnectionsPair ConnectionsPairConfiguration { get; set; }

        public Connection SourceConnection { get; set; }

        public Connection TargetConnection { get; set; }

        public QcConnectorInfo SourceConnectorConfig { get; set; }

        public QcConnectorInfo TargetConnectorConfig { get; set; }

        /// <summary>
        /// Computed on each read, and neither stored nor serialized. It looks up the step's types
        /// pair inside the connections pair by the step's LinkedObjectTypesPairId, so both
        /// StepConfig and ConnectionsPairConfiguration must be set.
        /// </summary>
        public LinkedObjectTypesPair LinkedTypesPairConfiguration
        {
            get
            {
                return ConnectionsPairConfiguration.LinkedObjectTypePairs[StepConfig.LinkedObjectTypesPairId];
            }
        }

        /// <summary>
        /// The setters are private: only the constructors assign these dictionaries, and everything
        /// else changes them by adding or replacing entries.
        /// </summary>
        public IDictionary<string, AttributeSchemaCollection> SourceUsedAttributes { get; private set; }

        public IDictionary<string, AttributeSchemaCollection> TargetUsedAttributes { get; private set; }

        public IDictionary<string, QcAttributeNameCollection> SourceAttributesForImport { get; private set; }

        public IDictionary<string, QcAttributeNameCollection> TargetAttributesForImport { get; private set; }

        /// <summary>
        /// An id that is neither the step's source nor its target connection makes IsSourceSide
        /// throw ArgumentException. The three lookups below behave the same way.
        /// </summary>
        public Connection Connection(Guid connectionId)
        {
            return IsSourceSide(connectionId) ? SourceConnection : TargetConnection;
        }

        public QcConnectorInfo ConnectorConfig(Guid connectionId)
        {
            return IsSourceSide(connectionId) ? SourceConnectorConfig : TargetConnectorConfig;
        }

        public IDictionary<string, AttributeSchemaCollection> UsedAttributes(Guid connectionId)
        {
            return IsSourceSide(connectionId) ? SourceUsedAttributes : TargetUsedAttributes;
        }

        public IDictionary<string, QcAttributeNameCollection> AttributesForImport(Guid connectionId)
        {
            return IsSourceSide(connectionId) ? SourceAttributesForImport : TargetAttributesForImport;
        }

        #endregion

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads forward until the reader has no more nodes, not just to the end of this element,
        /// so it consumes everything after it in the stream. Only start elements with known names
        /// are acted on, so element order is free and unknown elements are passed over. A part
        /// missing from the XML keeps its current value.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        // The outer wrapper carries no data of its own; its children are handled
                        // as the loop reaches them.
                        case workflowStepRunConfigTag:
                            break;
                        case stepConfigTag:
                            // Read moves from the wrapper into its content, and IsStartElement
                            // skips whitespace so the reader sits on the child element for
                            // CreateFromReader. An empty wrapper, or one without a child element,
                            // leaves the part unset.
                            if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())
                            {
                                StepConfig = XmlTools.CreateFromReader<WorkflowStep>(reader);
                            }
                            break;
                        case connectionsPairTag:
                            if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())
                            {
                                ConnectionsPairConfiguration = XmlTools.CreateFromReader<LinkedConnectionsPair>(reader);
                            }
                            break;
                        case sourceConnectionTag:
                            if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())
                            {
                                SourceConnection = XmlTools.CreateFromReader<Connection>(reader);
                            }
                            break;
                        case targetConnectionTag:
                            if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())
                            {
                                TargetConnection = XmlTools.CreateFromReader<Connection>(reader);
                            }
                            break;
                        case sourceConnectorConfigTag:
                            if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())
                            {
                                SourceConnectorConfig = XmlTools.CreateFromReader<QcConnectorInfo>(reader);
                            }
                            break;
                        case targetConnectorConfigTag:
                            if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())
                            {
                                TargetConnectorConfig = XmlTools.CreateFromReader<QcConnectorInfo>(reader);
                            }
                            break;
                        // The key comes from the objectType attribute. Without that attribute the
                        // step's source object type is used, which needs stepConfig to appear
                        // earlier in the XML; WriteXml places it first. MoveToElement returns from
                        // the attribute to the element, so IsEmptyElement and Read act on the
                        // element itself. A later element with the same key, compared
                        // case-insensitively, replaces the earlier entry.
                        case sourceUsedAttrsTag:
                            {
                                string objectType = reader.MoveToAttribute(objectTypeAttrName)
                                                        ? reader.ReadContentAsString()
                                                        : StepConfig.SourceObjectType;
                                reader.MoveToElement();
                                if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())
                                {
                                    SourceUsedAttributes[objectType] = XmlTools.CreateFromReader<AttributeSchemaCollection>(reader);
                                }
                                break;
                            }
                        // Same steps as the source case, but the key falls back to the step's
                        // target object type.
                        case targetUsedAttrsTag:
                            {
                                string objectType = reader.MoveToAttribute(objectTypeAttrName)
                                                        ? reader.ReadContentAsString()
                                                        : StepConfig.TargetObjectType;
                                reader.MoveToElement();
                                if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())
                                {
                                    TargetUsedAttributes[objectType] = XmlTools.CreateFromReader<AttributeSchemaCollection>(reader);
                                }
                                break;
                            }
                        // The attribute names are read into a new collection by
                        // SerializationHelper.ReadXml, run through XmlTools.ReadInOuterScope. The
                        // key falls back to the source object type, as for the used attributes.
                        case sourceAttrsForImportTag:
                            {
                                string objectType = reader.MoveToAttribute(objectTypeAttrName)
                                                        ? reader.ReadContentAsString()
                                                        : StepConfig.SourceObjectType;
                                reader.MoveToElement();
                                if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())
                                {
                                    SourceAttributesForImport[objectType] =
                                        XmlTools.ReadInOuterScope(
                                            reader, new QcAttributeNameCollection(),
                                            (r, col) => SerializationHelper.ReadXml(col, r));
                                }
                                break;
                            }
                        // Same steps as the source case, with the key falling back to the step's
                        // target object type.
                        case targetAttrsForImportTag:
                            {
                                string objectType = reader.MoveToAttribute(objectTypeAttrName)
                                                        ? reader.ReadContentAsString()
                                                        : StepConfig.TargetObjectType;
                                reader.MoveToElement();
                                if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())
                                {
                                    TargetAttributesForImport[objectType] =
                                        XmlTools.ReadInOuterScope(
                                            reader, new QcAttributeNameCollection(),
                                            (r, col) => SerializationHelper.ReadXml(col, r));
                                }
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Writes one workflowStepRunConfig element. Each configuration part gets its own wrapper
        /// element only when it is not null, so ReadXml leaves absent parts unset. StepConfig is
        /// written first, which lets ReadXml fall back to its object types for entries without an
        /// objectType attribute.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(workflowStepRunConfigTag);
            {
                if (StepConfig != null)
                {
                    writer.WriteStartElement(stepConfigTag);
                    {
                        StepConfig.WriteXml(writer);
                    }
                    writer.WriteEndElement();
                }

                if (ConnectionsPairConfiguration != null)
                {
                    writer.WriteStartElement(connectionsPairTag);
                    {
                        ConnectionsPairConfiguration.WriteXml(writer);
                    }
                    writer.WriteEndElement();
                }

                if (SourceConnection != null)
                {
                    writer.WriteStartElement(sourceConnectionTag);
                    {
                        SourceConnection.WriteXml(writer);
                    }
                    writer.WriteEndElement();
                }

                if (TargetConnection != null)
                {
                    writer.WriteStartElement(targetConnectionTag);
                    {
                        TargetConnection.WriteXml(writer);
                    }
                    writer.WriteEndElement();
                }

                if (SourceConnectorConfig != null)
                {
                    writer.WriteStartElement(sourceConnectorConfigTag);
                    {
                        SourceConnectorConfig.WriteXml(writer);
                    }
                    writer.WriteEndElement();
                }

                if (TargetConnectorConfig != null)
                {
                    writer.WriteStartElement(targetConnectorConfigTag);
                    {
                        TargetConnectorConfig.WriteXml(writer);
                    }
                    writer.WriteEndElement();
                }

                // Each dictionary entry becomes a separate element carrying its key in objectType,
                // so ReadXml restores it under the same key. Every value must be non-null, because
                // its own WriteXml is called on it.
                foreach (var pair in SourceUsedAttributes)
                {
                    writer.WriteStartElement(sourceUsedAttrsTag);
                    {
                        writer.WriteAttributeString(objectTypeAttrName, pair.Key);
                        pair.Value.WriteXml(writer);
                    }
                    writer.WriteEndElement();
                }

                foreach (var pair in TargetUsedAttributes)
                {
                    writer.WriteStartElement(targetUsedAttrsTag);
                    {
                        writer.WriteAttributeString(objectTypeAttrName, pair.Key);
                        pair.Value.WriteXml(writer);
                    }
                    writer.WriteEndElement();
                }

                // Attribute name collections are written by SerializationHelper.WriteXml, the
                // counterpart of the SerializationHelper.ReadXml call used when reading them.
                foreach (var pair in SourceAttributesForImport)
                {
                    writer.WriteStartElement(sourceAttrsForImportTag);
                    {
                        writer.WriteAttributeString(objectTypeAttrName, pair.Key);
                        SerializationHelper.WriteXml(pair.Value, writer);
                    }
                    writer.WriteEndElement();
                }

                foreach (var pair in TargetAttributesForImport)
                {
                    writer.WriteStartElement(targetAttrsForImportTag);
                    {
                        writer.WriteAttributeString(objectTypeAttrName, pair.Key);
                        SerializationHelper.WriteXml(pair.Value, writer);
                    }
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }

        #endregion

        /// <summary>
        /// The source side is checked first, so if the step's source and target ids are equal,
        /// every lookup resolves to the source side. A null StepConfig throws
        /// NullReferenceException, and an id on neither side throws ArgumentException.
        /// </summary>
        private bool IsSourceSide(Guid connectionId)
        {
            if (StepConfig.SourceConnectionId == connectionId)
                return true;
            else if (StepConfig.TargetConnectionId == connectionId)
                return false;
            else
                throw new ArgumentException("connectionId");
        }
    }
}
