/*
 * Holds the full configuration of one workflow step run and converts it to and from XML during
 * migration. The configuration covers the step, the connection pair, both connections and
 * connector configs, and per-object-type attribute collections for each side. ReadXml scans
 * elements by tag name and rebuilds each part. Connections are upgraded through
 * MigrationUtils.FixConnection50. Connector configs are re-serialized from QCConnectorInfo50 into
 * QcConnectorInfo, and object-reference attribute types are rewritten. WriteXml emits the same
 * tags, writing stepConfig first, which ReadXml needs because it keys attribute entries by
 * StepConfig's object types. The per-connection accessors choose the source or target member
 * through IsSourceSide, which compares the id with StepConfig's connection ids.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Collections.Generic;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.ServiceModel;

namespace Torritix.QuickConnect.Migration
{
    public class WorkflowStepRunConfigurationImpl50 : IWorkflowStepRunConfiguration, IXmlSerializable
    {
        /// <summary>
        /// Used only to warn about unknown element names met in ReadXml.
        /// </summary>
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Tag names shared by ReadXml and WriteXml; renaming one changes both the written format
        /// and what can be read back.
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
        /// <summary>
        /// Attribute that WriteXml puts on each attribute-collection element to carry its
        /// dictionary key; ReadXml does not read it.
        /// </summary>
        private const string objectTypeAttrName = "objectType";
        
        public WorkflowStepRunConfigurationImpl50()
        {
            // All four dictionaries are keyed by object type name and compare keys ignoring case,
            // so "Contact" and "contact" address the same entry.
            SourceUsedAttributes = new Dictionary<string, AttributeSchemaCollection>(StringComparer.OrdinalIgnoreCase);
            TargetUsedAttributes = new Dictionary<string, AttributeSchemaCollection>(StringComparer.OrdinalIgnoreCase);
            SourceAttributesForImport = new Dictionary<string, QcAttributeNameCollection>(StringComparer.OrdinalIgnoreCase);
            TargetAttributesForImport = new Dictionary<string, QcAttributeNameCollection>(StringComparer.OrdinalIgnoreCase);
        }

        #region IWorkflowStepRunConfiguration Members

        public WorkflowStep StepConfig
        {
            get;
            set;
        }

        public LinkedConnectionsPair ConnectionsPairConfiguration
        {
            get;
            set;
        }

        /// <summary>
        /// Requires both ConnectionsPairConfiguration and StepConfig to be set; looks up the pair
        /// whose id is StepConfig.LinkedObjectTypesPairId in the connection pair's collection.
        /// </summary>
        public LinkedObjectTypesPair LinkedTypesPairConfiguration
        {
            get
            {
                return ConnectionsPairConfiguration.LinkedObjectTypePairs[StepConfig.LinkedObjectTypesPairId];
            }
        }

        public Connection SourceConnection
        {
            get;
            set;
        }

        public Connection TargetConnection
        {
            get;
            set;
        }

        /// <summary>
        /// Returns SourceConnection when the id equals StepConfig.SourceConnectionId and
        /// TargetConnection when it equals TargetConnectionId. Any other id makes IsSourceSide
        /// throw.
        /// </summary>
        public Connection Connection(Guid connectionId)
        {
            if (IsSourceSide(connectionId))
            {
                return SourceConnection;
            }
            return TargetConnection;
        }

        QcConnectorInfo sourceConnectorConfig;
        public QcConnectorInfo SourceConnectorConfig
        {
            get
            {
                return sourceConnectorConfig;
            }
            set
            {
                sourceConnectorConfig = value;
            }
        }

        QcConnectorInfo targetConnectorConfig;
        public QcConnectorInfo TargetConnectorConfig
        {
            get
            {
                return targetConnectorConfig;
            }
            set
            {
                targetConnectorConfig = value;
            }
        }

        /// <summary>
        /// Same side selection as Connection(Guid), applied to the connector configs.
        /// </summary>
        public QcConnectorInfo ConnectorConfig(Guid connectionId)
        {
            if (IsSourceSide(connectionId))
            {
                return SourceConnectorConfig;
            }
            return TargetConnectorConfig;
        }

        /// <summary>
        /// The setter is private: the constructor creates the dictionary once, and ReadXml and
        /// callers change its entries, not the reference.
        /// </summary>
        public IDictionary<string, AttributeSchemaCollection> SourceUsedAttributes
        {
            get;
            private set;
        }

        public IDictionary<string, AttributeSchemaCollection> TargetUsedAttributes
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns the side's whole dictionary, not a copy, so changes made by the caller land in
        /// this object.
        /// </summary>
        public IDictionary<string, AttributeSchemaCollection> UsedAttributes(Guid connectionId)
        {
            if (IsSourceSide(connectionId))
            {
                return SourceUsedAttributes;
            }
            return TargetUsedAttributes;
        }

        public IDictionary<string, QcAttributeNameCollection> SourceAttributesForImport
        {
            get;
            private set;
        }

        public IDictionary<string, QcAttributeNameCollection> TargetAttributesForImport
        {
            get;
            private set;
        }

        /// <summary>
        /// Same side rule as UsedAttributes, returning the attribute-name collections selected for
        /// import.
        /// </summary>
        public IDictionary<string, Torritix.QuickConnect.UnifiedConnectorModel.QcAttributeNameCollection> AttributesForImport(Guid connectionId)
        {
            if (IsSourceSide(connectionId))
            {
                return SourceAttributesForImport;
            }
            return TargetAttributesForImport;
        }

        #endregion IWorkflowStepRunConfiguration Members

        #region IXmlSerializable Members

        /// <summary>
        /// No schema is supplied.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Calls reader.Read until it returns false, so it consumes all input after the start
        /// position rather than stopping at the end of its own element. Wrapper tags are matched by
        /// name wherever they appear. A later occurrence of a tag overwrites an earlier one.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        
                        // The root wrapper carries no data; continuing moves the loop into its
                        // children.
                        case workflowStepRunConfigTag:
                            continue;

                        case stepConfigTag:
                            // For a non-empty wrapper, Read steps inside it and IsStartElement
                            // skips to the first content node and checks that it is an element;
                            // only then is the child deserialized. An empty or element-less
                            // wrapper leaves the property unchanged.
                            if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())
                            {
                                StepConfig = XmlTools.CreateFromReader<WorkflowStep>(reader);
                            }
                            continue;

                        case connectionsPairTag:
                            if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())
                            {
                                ConnectionsPairConfiguration = XmlTools.CreateFromReader<LinkedConnectionsPair>(reader);
                            }
                            continue;

                        case sourceConnectionTag:
                            if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())
                            {
                                // The stored connection is read in the Connection52 shape and
                                // converted through MigrationUtils.FixConnection50 with false
                                // before use.
                                SourceConnection = MigrationUtils.FixConnection50(XmlTools.CreateFromReader<Torritix.QuickConnect.Migration.Connection52>(reader), false);
                            }
                            continue;

                        case targetConnectionTag:
                            if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())
                            {
                                TargetConnection = MigrationUtils.FixConnection50(XmlTools.CreateFromReader<Torritix.QuickConnect.Migration.Connection52>(reader), false);
                            }
                            continue;

                        case sourceConnectorConfigTag:
                            if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())
                            {
                                // Converts the older type by writing it to an XML string and
                                // reading that string back as QcConnectorInfo, so the two types'
                                // XML shapes must match for fields to carry over.
                                var sourceConnectorConfig50 = XmlTools.CreateFromReader<QCConnectorInfo50>(reader);
                                String connectorConfigXml = XmlTools.GetXmlRepresentation(sourceConnectorConfig50);
                                SourceConnectorConfig = XmlTools.CreateFromXmlString<QcConnectorInfo>(connectorConfigXml);
                            }
                            continue;

                        case targetConnectorConfigTag:
                            if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())
                            {
                                var targetConnectorConfig50 = XmlTools.CreateFromReader<QCConnectorInfo50>(reader);
                                String connectorConfigXml = XmlTools.GetXmlRepresentation(targetConnectorConfig50);
                                TargetConnectorConfig = XmlTools.CreateFromXmlString<QcConnectorInfo>(connectorConfigXml);
                            }
                            continue;

                        case sourceUsedAttrsTag:
                            if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())
                            {
                                // ReadOuterXml takes the whole child element as text and advances
                                // the reader past it. The replace turns type="ObjectReference"
                                // into type="String" isObjectReference="true"; only that exact
                                // double-quoted text is matched.
                                String sUsedAttrsXml = reader.ReadOuterXml();
                                sUsedAttrsXml = sUsedAttrsXml.Replace(
                                    "type=\"ObjectReference\"",
                                    "type=\"String\" isObjectReference=\"true\"");

                                // The key comes from StepConfig.SourceObjectType, not from the
                                // element's objectType attribute. StepConfig must therefore
                                // already have been read, or this line throws, and every
                                // sourceUsedAttrs element lands on the same key.
                                SourceUsedAttributes[StepConfig.SourceObjectType] = XmlTools.CreateFromXmlString<AttributeSchemaCollection>(sUsedAttrsXml);
                            }
                            continue;

                        case targetUsedAttrsTag:
                            if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())
                            {
                                String tUsedAttrsXml = reader.ReadOuterXml();
                                tUsedAttrsXml = tUsedAttrsXml.Replace(
                                    "type=\"ObjectReference\"",
                                    "type=\"String\" isObjectReference=\"true\"");

                                // Same conversion for the target side, keyed by
                                // StepConfig.TargetObjectType, with the same need for StepConfig
                                // to be read first.
                                TargetUsedAttributes[StepConfig.TargetObjectType] = XmlTools.CreateFromXmlString<AttributeSchemaCollection>(tUsedAttrsXml);
                            }
                            continue;

                        case sourceAttrsForImportTag:
                            if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())
                            {
                                // ReadInOuterScope is handed a fresh collection and a callback
                                // that fills it through SerializationHelper.ReadXml; its result is
                                // stored under the step's source object type.
                                SourceAttributesForImport[StepConfig.SourceObjectType] = XmlTools.ReadInOuterScope(
                                    reader,
                                    new QcAttributeNameCollection(),
                                    (r, col) => SerializationHelper.ReadXml(col, r));
                            }
                            continue;

                        case targetAttrsForImportTag:
                            if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())
                            {
                                // Target counterpart, stored under StepConfig.TargetObjectType.
                                TargetAttributesForImport[StepConfig.TargetObjectType] = XmlTools.ReadInOuterScope(
                                    reader,
                                    new QcAttributeNameCollection(),
                                    (r, col) => SerializationHelper.ReadXml(col, r));
                            }
                            continue;

                        // Unknown elements are only logged; break leaves the switch and the loop
                        // goes on with the next node, so the element's children are still visited.
                        default:
                            log.Warn("XmlNode '{0}' is unknown!", reader.Name);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Writes its own wrapper element around all parts. Null members are skipped entirely, so
        /// after a round trip they stay null.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(workflowStepRunConfigTag); // begin - workflowStepRunConfig

            // stepConfig is written before every attribute element, matching ReadXml's need to
            // know the object types when it reaches those elements.
            if (StepConfig != null)
            {
                writer.WriteStartElement(stepConfigTag); // begin - stepConfig
                StepConfig.WriteXml(writer);
                writer.WriteEndElement(); // end - stepConfig
            }
            if (ConnectionsPairConfiguration != null)
            {
                writer.WriteStartElement(connectionsPairTag); // begin - connectionsPair
                ConnectionsPairConfiguration.WriteXml(writer);
                writer.WriteEndElement(); // end - connectionsPair
            }
            if (SourceConnection != null)
            {
                writer.WriteStartElement(sourceConnectionTag); // begin - sourceConnection
                SourceConnection.WriteXml(writer);
                writer.WriteEndElement(); // end - sourceConnection
            }
            if (TargetConnection != null)
            {
                writer.WriteStartElement(targetConnectionTag); // begin - targetConnection
                TargetConnection.WriteXml(writer);
                writer.WriteEndElement(); // end - targetConnection
            }
            if (SourceConnectorConfig != null)
            {
                writer.WriteStartElement(sourceConnectorConfigTag); // begin - sourceConnectorConfig
                SourceConnectorConfig.WriteXml(writer);
                writer.WriteEndElement(); // end - sourceConnectorConfig
            }
            if (TargetConnectorConfig != null)
            {
                writer.WriteStartElement(targetConnectorConfigTag); // begin - targetConnectorConfig
                TargetConnectorConfig.WriteXml(writer);
                writer.WriteEndElement(); // end - targetConnectorConfig
            }
            // Writes one element per dictionary entry, with the key in the objectType attribute;
            // an empty dictionary writes nothing.
            foreach (KeyValuePair<String, AttributeSchemaCollection> usedAttrsPair in SourceUsedAttributes)
            {
                writer.WriteStartElement(sourceUsedAttrsTag); // begin - sourceUsedAttrs
                writer.WriteAttributeString(objectTypeAttrName, usedAttrsPair.Key);
                usedAttrsPair.Value.WriteXml(writer);
                writer.WriteEndElement(); // end - sourceUsedAttrs
            }
            foreach (KeyValuePair<String, AttributeSchemaCollection> usedAttrsPair in TargetUsedAttributes)
            {
                writer.WriteStartElement(targetUsedAttrsTag); // begin - targetUsedAttrs
                writer.WriteAttributeString(objectTypeAttrName, usedAttrsPair.Key);
                usedAttrsPair.Value.WriteXml(writer);
                writer.WriteEndElement(); // end - targetUsedAttrs
            }
            // Import name collections go through SerializationHelper.WriteXml, the counterpart of
            // the SerializationHelper.ReadXml callback used when reading.
            foreach (KeyValuePair<String, QcAttributeNameCollection> attrsForImportPair in SourceAttributesForImport)
            {
                writer.WriteStartElement(sourceAttrsForImportTag); // begin - sourceAttrsForImport
                writer.WriteAttributeString(objectTypeAttrName, attrsForImportPair.Key);
                SerializationHelper.WriteXml(attrsForImportPair.Value, writer);
                writer.WriteEndElement(); // end - sourceAttrsForImport
            }
            foreach (KeyValuePair<String, QcAttributeNameCollection> attrsForImportPair in TargetAttributesForImport)
            {
                writer.WriteStartElement(targetAttrsForImportTag); // begin - targetAttrsForImport
                writer.WriteAttributeString(objectTypeAttrName, attrsForImportPair.Key);
                SerializationHelper.WriteXml(attrsForImportPair.Value, writer);
                writer.WriteEndElement(); // end - targetAttrsForImport
            }

            writer.WriteEndElement(); // end - workflowStepRunConfig
        }

        #endregion IXmlSerializable Members

        #region Helper Functions

        /// <summary>
        /// Requires StepConfig to be set. The source id is checked first, so when source and target
        /// ids are equal the source side is chosen. An id matching neither throws ArgumentException
        /// with the text "connectionId".
        /// </summary>
        private bool IsSourceSide(Guid connectionId)
        {
            if (StepConfig.SourceConnectionId == connectionId)
            {
                return true;
            }
            if (StepConfig.TargetConnectionId == connectionId)
            {
                return false;
            }
            throw new ArgumentException("connectionId");
        }

        #endregion Helper Functions
    }
}
