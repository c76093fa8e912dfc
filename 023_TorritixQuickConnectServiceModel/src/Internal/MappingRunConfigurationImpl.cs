/*
 * Holds the configuration for one mapping run between two connections, with one slot per side, and
 * writes it to and reads it from XML. Each side keeps a connection, its connector info, the
 * attribute schemas in use and the attribute names for import, in paired fields. Every lookup
 * picks a side by comparing the requested Guid with the Id of the stored connection, trying side 1
 * first. SetOneSideConfig fills one side once LinkedTypesPairConfiguration is set. WriteXml emits
 * a mappingRunConfig element whose children ReadXml accepts in any order.
 */
namespace Torritix.QuickConnect.ServiceModel.Internal
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    using Torritix.QuickConnect.UnifiedConnectorModel;
    using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

    public class MappingRunConfigurationImpl : IXmlSerializable, IMappingRunConfiguration
    {
        /// <summary>
        /// ReadXml and WriteXml share these element and attribute names, so renaming one changes
        /// the XML format and stops documents in the old format from reading back.
        /// </summary>
        private const string mappingRunConfigTag = "mappingRunConfig";
        private const string typesPairTag = "typesPair";
        private const string connection1Tag = "connection1";
        private const string connection2Tag = "connection2";
        private const string connectorConfig1Tag = "connectorConfig1";
        private const string connectorConfig2Tag = "connectorConfig2";
        private const string usedAttrs1Tag = "usedAttrs1";
        private const string usedAttrs2Tag = "usedAttrs2";
        private const string attrsForImport1Tag = "attrsForImport1";
        private const string attrsForImport2Tag = "attrsForImport2";
        private const string objectTypeAttrName = "objectType";

        /// <summary>
        /// Side 1 and side 2 are told apart only by the Id of the stored connection. Until a side's
        /// connection is set, every lookup for that side returns null, even for an Id that the
        /// types pair names.
        /// </summary>
        private Connection connection1;
        private Connection connection2;
        private QcConnectorInfo connectorConfig1;
        private QcConnectorInfo connectorConfig2;
        /// <summary>
        /// These maps are keyed by object type name and compare keys case-insensitively. An entry
        /// stored under "Contact" is therefore found under "contact", and a write under either
        /// spelling replaces it.
        /// </summary>
        private readonly IDictionary<string, AttributeSchemaCollection> usedAttributes1 = new Dictionary<string, AttributeSchemaCollection>(StringComparer.OrdinalIgnoreCase);
        private readonly IDictionary<string, AttributeSchemaCollection> usedAttributes2 = new Dictionary<string, AttributeSchemaCollection>(StringComparer.OrdinalIgnoreCase);
        private readonly IDictionary<string, QcAttributeNameCollection> attributesForImport1 = new Dictionary<string, QcAttributeNameCollection>(StringComparer.OrdinalIgnoreCase);
        private readonly IDictionary<string, QcAttributeNameCollection> attributesForImport2 = new Dictionary<string, QcAttributeNameCollection>(StringComparer.OrdinalIgnoreCase);

        public MappingRunConfigurationImpl()
        {
            usedAttributes1 = new Dictionary<string, AttributeSchemaCollection>(StringComparer.OrdinalIgnoreCase);
            usedAttributes2 = new Dictionary<string, AttributeSchemaCollection>(StringComparer.OrdinalIgnoreCase);
            attributesForImport1 = new Dictionary<string, QcAttributeNameCollection>(StringComparer.OrdinalIgnoreCase);
            attributesForImport2 = new Dictionary<string, QcAttributeNameCollection>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Pulls both sides out of another configuration, using the connection Ids of its types
        /// pair; the pair object itself is shared, not copied. Each map is rebuilt as a new
        /// case-insensitive dictionary, so adding or removing keys here does not touch the source's
        /// maps. If the source returns null for a side's map, the Dictionary constructor throws
        /// ArgumentNullException. It throws ArgumentException if the source map holds two keys that
        /// differ only by case.
        /// </summary>
        public MappingRunConfigurationImpl(IMappingRunConfiguration from)
        {
            LinkedTypesPairConfiguration = from.LinkedTypesPairConfiguration;

            this.connection1 = from.Connection(LinkedTypesPairConfiguration.Connection1Id);
            this.connection2 = from.Connection(LinkedTypesPairConfiguration.Connection2Id);
            this.connectorConfig1 = from.ConnectorConfig(LinkedTypesPairConfiguration.Connection1Id);
            this.connectorConfig2 = from.ConnectorConfig(LinkedTypesPairConfiguration.Connection2Id);
            this.usedAttributes1 = new Dictionary<string, AttributeSchemaCollection>(from.UsedAttributes(LinkedTypesPairConfiguration.Connection1Id),StringComparer.OrdinalIgnoreCase);
            this.usedAttributes2 = new Dictionary<string, AttributeSchemaCollection>(from.UsedAttributes(LinkedTypesPairConfiguration.Connection2Id), StringComparer.OrdinalIgnoreCase);
            this.attributesForImport1 = new Dictionary<string, QcAttributeNameCollection>(from.AttributesForImport(LinkedTypesPairConfiguration.Connection1Id), StringComparer.OrdinalIgnoreCase);
            this.attributesForImport2 = new Dictionary<string, QcAttributeNameCollection>(from.AttributesForImport(LinkedTypesPairConfiguration.Connection2Id), StringComparer.OrdinalIgnoreCase);
        }

        #region ISyncRunConfiguration Members

        public LinkedObjectTypesPair LinkedTypesPairConfiguration { get; set; }
        /// <summary>
        /// Tries side 1 before side 2, so if both stored connections share one Id, side 1 always
        /// wins. An Id that matches neither side gives null.
        /// </summary>
        public Connection Connection(Guid connectionId)
        {
            if (connection1 != null && connection1.Id == connectionId) return connection1;
            if (connection2 != null && connection2.Id == connectionId) return connection2;
            return null;
        }

        /// <summary>
        /// Chooses the side by the connection's Id, not by anything inside the connector info.
        /// Connector info stored for a side cannot be reached until that side's connection is also
        /// set.
        /// </summary>
        public QcConnectorInfo ConnectorConfig(Guid connectionId)
        {
            if (connection1 != null && connection1.Id == connectionId) return connectorConfig1;
            if (connection2 != null && connection2.Id == connectionId) return connectorConfig2;
            return null;
        }

        /// <summary>
        /// Returns the live map rather than a copy, so callers that add to it change this
        /// configuration. SetOneSideConfig writes through this method.
        /// </summary>
        public IDictionary<string, AttributeSchemaCollection> UsedAttributes(Guid connectionId)
        {
            if (connection1 != null && connection1.Id == connectionId) return usedAttributes1;
            if (connection2 != null && connection2.Id == connectionId) return usedAttributes2;
            return null;
        }

        /// <summary>
        /// Resolves the side in the same way as UsedAttributes and gives the live map, or null for
        /// an unknown Id.
        /// </summary>
        public IDictionary<string, QcAttributeNameCollection> AttributesForImport(Guid connectionId)
        {
            if (connection1 != null && connection1.Id == connectionId) return attributesForImport1;
            if (connection2 != null && connection2.Id == connectionId) return attributesForImport2;
            return null;
        }

        /// <summary>
        /// Requires LinkedTypesPairConfiguration to be set, and the connection's Id to equal one of
        /// the pair's two connection Ids; otherwise it throws InvalidOperationException. Example:
        /// the pair names ids A and B, and a connection with Id B arrives. The second branch runs,
        /// the object type is read as ObjectType[B], say "Contact", and usedAttributes2["Contact"]
        /// and attributesForImport2["Contact"] are replaced.
        /// </summary>
        public void SetOneSideConfig(Connection connection, QcConnectorInfo connectorConfig, AttributeSchemaCollection usedAttributes, QcAttributeNameCollection attributesForImport)
        {
            if (LinkedTypesPairConfiguration == null)
            {
                throw new InvalidOperationException("LinkedTypesPairConfiguration property is not initialized.");
            }

            // Connection1Id is tested first, so a pair with equal ids always fills side 1.
            if (connection.Id == LinkedTypesPairConfiguration.Connection1Id)
            {
                connection1 = connection;
                connectorConfig1 = connectorConfig;
            }
            else if (connection.Id == LinkedTypesPairConfiguration.Connection2Id)
            {
                connection2 = connection;
                connectorConfig2 = connectorConfig;
            }
            else
            {
                throw new InvalidOperationException("invalid connection.Id");
            }

            // The object type for this connection becomes the map key. A side therefore holds one
            // entry per object type, and a later call for the same type overwrites the earlier
            // one.
            string objecttype = LinkedTypesPairConfiguration.ObjectType[connection.Id];

            // This must run after the connection field is assigned above. UsedAttributes finds the
            // side through that field, and without it would return null for a side set for the
            // first time.
            UsedAttributes(connection.Id)[objecttype] = usedAttributes;
            AttributesForImport(connection.Id)[objecttype] = attributesForImport;
        }
        #endregion //ISyncRunConfiguration Members

        #region IXmlSerializable Members

        /// <summary>
        /// No schema is supplied; the element layout is defined only by WriteXml and ReadXml.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads every element up to the end of the element the reader starts on, dispatching on
        /// element name and ignoring names it does not know. Later elements overwrite earlier ones
        /// with the same tag or objectType key, keys compared case-insensitively. The loop stops
        /// after that end element, so any elements that follow in the same reader are left unread.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // The depth of the starting element marks the end element that ends this read; end
            // elements of nested children sit deeper and are passed over.
            int startDepth = reader.Depth;
            // A self-closing start has no end element, so the reader is only moved past it.
            if (reader.NodeType == XmlNodeType.Element && reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == startDepth)
                {
                    reader.Read();
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        // WriteXml puts its content inside its own mappingRunConfig element.
                        // Reading starts on the outer element, so this wrapper is passed over and
                        // its children are read on the next turns of the loop.
                        case mappingRunConfigTag:
                            break;
                        case typesPairTag:
                            if (!reader.IsEmptyElement)
                            {
                                // Moves onto the first child of the tag. If that node is not a
                                // start element, such as text or the tag's own end, the tag is
                                // ignored and the current value is kept.
                                if (!reader.Read()) break;
                                if (!reader.IsStartElement()) break;
                                LinkedTypesPairConfiguration = XmlTools.CreateFromReader<LinkedObjectTypesPair>(reader);
                            }
                            break;
                        case connection1Tag:
                            if (!reader.IsEmptyElement)
                            {
                                if (!reader.Read()) break;
                                if (!reader.IsStartElement()) break;
                                connection1 = XmlTools.CreateFromReader<Connection>(reader);
                            }
                            break;
                        case connection2Tag:
                            if (!reader.IsEmptyElement)
                            {
                                if (!reader.Read()) break;
                                if (!reader.IsStartElement()) break;
                                connection2 = XmlTools.CreateFromReader<Connection>(reader);
                            }
                            break;
                        case connectorConfig1Tag:
                            if (!reader.IsEmptyElement)
                            {
                                if (!reader.Read()) break;
                                if (!reader.IsStartElement()) break;
                                connectorConfig1 = XmlTools.CreateFromReader<QcConnectorInfo>(reader);
                            }
                            break;
                        case connectorConfig2Tag:
                            if (!reader.IsEmptyElement)
                            {
                                if (!reader.Read()) break;
                                if (!reader.IsStartElement()) break;
                                connectorConfig2 = XmlTools.CreateFromReader<QcConnectorInfo>(reader);
                            }
                            break;
                        case usedAttrs1Tag:
                            {
                                // With no objectType attribute, the key falls back to the types
                                // pair's object type for connection 1. That needs typesPair and
                                // connection1 to appear earlier in the document, which WriteXml's
                                // order gives; otherwise it throws NullReferenceException.
                                var objectType = reader.MoveToAttribute(objectTypeAttrName) ? reader.ReadContentAsString() : LinkedTypesPairConfiguration.ObjectType[connection1.Id];
                                // Reading the attribute leaves the reader on the attribute node.
                                // Moving back to the element makes IsEmptyElement and the
                                // following Read refer to the element itself.
                                reader.MoveToElement();
                                if (!reader.IsEmptyElement)
                                {
                                    if (!reader.Read()) break;
                                    if (!reader.IsStartElement()) break;
                                    usedAttributes1[objectType] = XmlTools.CreateFromReader<AttributeSchemaCollection>(reader);
                                }
                            }
                            break;
                        case usedAttrs2Tag:
                            {
                                // Same fallback as side 1, but it needs connection2 to have been
                                // read before this element.
                                var objectType = reader.MoveToAttribute(objectTypeAttrName) ? reader.ReadContentAsString() : LinkedTypesPairConfiguration.ObjectType[connection2.Id];
                                reader.MoveToElement();
                                if (!reader.IsEmptyElement)
                                {
                                    if (!reader.Read()) break;
                                    if (!reader.IsStartElement()) break;
                                    usedAttributes2[objectType] = XmlTools.CreateFromReader<AttributeSchemaCollection>(reader);
                                }
                            }
                            break;
                        case attrsForImport1Tag:
                            {
                                var objectType = reader.MoveToAttribute(objectTypeAttrName) ? reader.ReadContentAsString() : LinkedTypesPairConfiguration.ObjectType[connection1.Id];
                                reader.MoveToElement();
                                if (!reader.IsEmptyElement)
                                {
                                    if (!reader.Read()) break;
                                    if (!reader.IsStartElement()) break;
                                    // The name collection is built empty, then filled by
                                    // SerializationHelper from the child element the reader now
                                    // stands on.
                                    attributesForImport1[objectType] = XmlTools.ReadInOuterScope(reader, new QcAttributeNameCollection(),
                                        delegate(XmlReader r, QcAttributeNameCollection col)
                                        {
                                            SerializationHelper.ReadXml(col, r);
                                        });
                                }
                            }
                            break;
                        case attrsForImport2Tag:
                            {
                                // The key comes from the attribute if there is one; otherwise it
                                // is the pair's object type for connection 2, which needs
                                // typesPair and connection2 to be read earlier.
                                var objectType = reader.MoveToAttribute(objectTypeAttrName) ? reader.ReadContentAsString() : LinkedTypesPairConfiguration.ObjectType[connection2.Id];
                                reader.MoveToElement();
                                if (!reader.IsEmptyElement)
                                {
                                    if (!reader.Read()) break;
                                    if (!reader.IsStartElement()) break;
                                    attributesForImport2[objectType] = XmlTools.ReadInOuterScope(reader, new QcAttributeNameCollection(),
                                        delegate(XmlReader r, QcAttributeNameCollection col)
                                        {
                                            SerializationHelper.ReadXml(col, r);
                                        });
                                }
                            }
                            break;
                    }
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // The whole configuration goes inside a mappingRunConfig element nested in whatever
            // element the caller has opened; ReadXml passes this wrapper over.
            writer.WriteStartElement(mappingRunConfigTag);

            // Null single values are left out entirely, and ReadXml then leaves the matching field
            // at its current value.
            if (LinkedTypesPairConfiguration != null)
            {
                writer.WriteStartElement(typesPairTag);
                LinkedTypesPairConfiguration.WriteXml(writer);
                writer.WriteEndElement();
            }

            // Connections are written after the types pair and before the attribute maps. That
            // order lets ReadXml's objectType fallback work if an attribute is missing.
            if (connection1 != null)
            {
                writer.WriteStartElement(connection1Tag);
                connection1.WriteXml(writer);
                writer.WriteEndElement();
            }

            if (connection2 != null)
            {
                writer.WriteStartElement(connection2Tag);
                connection2.WriteXml(writer);
                writer.WriteEndElement();
            }

            if (connectorConfig1 != null)
            {
                writer.WriteStartElement(connectorConfig1Tag);
                connectorConfig1.WriteXml(writer);
                writer.WriteEndElement();
            }

            if (connectorConfig2 != null)
            {
                writer.WriteStartElement(connectorConfig2Tag);
                connectorConfig2.WriteXml(writer);
                writer.WriteEndElement();
            }

            // Each map entry becomes its own element and always carries its key in the objectType
            // attribute. On read-back the key is therefore taken from the attribute and never from
            // the fallback.
            foreach (KeyValuePair<string, AttributeSchemaCollection> p in usedAttributes1)
            {
                writer.WriteStartElement(usedAttrs1Tag);
                writer.WriteAttributeString(objectTypeAttrName, p.Key);
                p.Value.WriteXml(writer);
                writer.WriteEndElement();
            }

            foreach (KeyValuePair<string, AttributeSchemaCollection> p in usedAttributes2)
            {
                writer.WriteStartElement(usedAttrs2Tag);
                writer.WriteAttributeString(objectTypeAttrName, p.Key);
                p.Value.WriteXml(writer);
                writer.WriteEndElement();
            }

            // Import name lists go through SerializationHelper rather than a WriteXml method of
            // their own, matching the SerializationHelper.ReadXml call in ReadXml.
            foreach (KeyValuePair<string, QcAttributeNameCollection> p in attributesForImport1)
            {
                writer.WriteStartElement(attrsForImport1Tag);
                writer.WriteAttributeString(objectTypeAttrName, p.Key);
                SerializationHelper.WriteXml(p.Value, writer);
                writer.WriteEndElement();
            }

            foreach (KeyValuePair<string, QcAttributeNameCollection> p in attributesForImport2)
            {
                writer.WriteStartElement(attrsForImport2Tag);
                writer.WriteAttributeString(objectTypeAttrName, p.Key);
                SerializationHelper.WriteXml(p.Value, writer);
                writer.WriteEndElement();
            }

            // Closes the mappingRunConfig wrapper opened at the start; the caller's own element
            // stays open.
            writer.WriteEndElement();
        }

        #endregion //IXmlSerializable Members
    }
}
