/*
 * Holds the configuration of one mapping run between two connections and builds it from its stored
 * XML form. Each per-connection piece sits in a numbered slot, 1 or 2, and the public lookups pick
 * a slot by comparing the given id with connection1 and then connection2. ReadXml walks the whole
 * element stream and fills slots by tag name, turning the Connection52 and QCConnectorInfo50
 * shapes it reads into Connection and QcConnectorInfo. WriteXml emits the slots in a fixed order
 * that ReadXml depends on: the attribute elements need the types pair and the matching connection
 * to be read first.
 */
using System;
using System.Collections.Generic;

using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Migration
{
    public class MappingRunConfigurationImpl50 : IMappingRunConfiguration, ISyncRunConfiguration, IXmlSerializable
    {
        /// <summary>
        /// Used only to warn about element names that ReadXml does not know.
        /// </summary>
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();


        /// <summary>
        /// Element names shared by ReadXml and WriteXml; changing one changes the stored format in
        /// both directions.
        /// </summary>
        private const string mappingRunConfigTag = @"mappingRunConfig";
        private const string typesPairTag        = @"typesPair";
        private const string connection1Tag      = @"connection1";
        private const string connection2Tag      = @"connection2";
        private const string connectorConfig1Tag = @"connectorConfig1";
        private const string connectorConfig2Tag = @"connectorConfig2";
        private const string usedAttrs1Tag       = @"usedAttrs1";
        private const string usedAttrs2Tag       = @"usedAttrs2";
        private const string attrsForImport1Tag  = @"attrsForImport1";
        private const string attrsForImport2Tag  = @"attrsForImport2";

        /// <summary>
        /// WriteXml writes this attribute on each usedAttrs and attrsForImport element. ReadXml
        /// never reads it and keys entries from the types pair instead.
        /// </summary>
        private const string objectTypeAttrName  = @"objectType";



        /// <summary>
        /// Maps each connection id to its object type. ReadXml uses it to key the attribute
        /// dictionaries, so it must be set before those elements are read.
        /// </summary>
        public LinkedObjectTypesPair LinkedTypesPairConfiguration { get; set; }


        private Connection connection1;
        private Connection connection2;


        private QcConnectorInfo connectorConfig1;
        private QcConnectorInfo connectorConfig2;


        /// <summary>
        /// Keyed by object type name and compared case-insensitively, so "Contact" and "contact"
        /// share one entry.
        /// </summary>
        private readonly IDictionary<string, AttributeSchemaCollection> usedAttributes1 = new Dictionary<string, AttributeSchemaCollection>(StringComparer.OrdinalIgnoreCase);
        private readonly IDictionary<string, AttributeSchemaCollection> usedAttributes2 = new Dictionary<string, AttributeSchemaCollection>(StringComparer.OrdinalIgnoreCase);


        private readonly IDictionary<string, QcAttributeNameCollection> attributesForImport1 = new Dictionary<string, QcAttributeNameCollection>(StringComparer.OrdinalIgnoreCase);
        private readonly IDictionary<string, QcAttributeNameCollection> attributesForImport2 = new Dictionary<string, QcAttributeNameCollection>(StringComparer.OrdinalIgnoreCase);


        /// <summary>
        /// Returns whichever of connection1 or connection2 has an Id equal to connectionId,
        /// checking slot 1 first, so slot 1 wins if both share an id. Returns null when neither is
        /// set or matches.
        /// </summary>
        public Connection Connection(Guid connectionId)
        {
            if (connection1 != null && connection1.Id == connectionId) return connection1;
            if (connection2 != null && connection2.Id == connectionId) return connection2;

            return null;
        }

        /// <summary>
        /// Uses the same slot choice as Connection: the config is found through its connection's
        /// id, so it cannot be reached while that connection slot is null.
        /// </summary>
        public QcConnectorInfo ConnectorConfig(Guid connectionId)
        {
            if (connection1 != null && connection1.Id == connectionId) return connectorConfig1;
            if (connection2 != null && connection2.Id == connectionId) return connectorConfig2;

            return null;
        }

        /// <summary>
        /// Returns the live dictionary field itself, so entries a caller adds are what WriteXml
        /// later writes.
        /// </summary>
        public IDictionary<string, AttributeSchemaCollection> UsedAttributes(Guid connectionId)
        {
            if (connection1 != null && connection1.Id == connectionId) return usedAttributes1;
            if (connection2 != null && connection2.Id == connectionId) return usedAttributes2;

            return null;
        }

        /// <summary>
        /// Same slot rule; an unknown id gives null rather than an empty dictionary.
        /// </summary>
        public IDictionary<string, QcAttributeNameCollection> AttributesForImport(Guid connectionId)
        {
            if (connection1 != null && connection1.Id == connectionId) return attributesForImport1;
            if (connection2 != null && connection2.Id == connectionId) return attributesForImport2;

            return null;
        }


        
        
        #region Xml Serialization

        /// <summary>
        /// Returns null, as IXmlSerializable implementations are expected to; no schema is
        /// published.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads every node to the end of the reader and acts only on elements; a continue inside
        /// the switch goes straight to the next Read. Each child tag follows one guard pattern:
        /// skip an empty element, step to its first child, require a start element, then
        /// deserialize that child. The root mappingRunConfig element needs no work and lets the
        /// loop go on to its children.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element)
                    continue;

                switch (reader.Name)
                {
                    case mappingRunConfigTag:
                        {
                            break;
                        }

                    case typesPairTag:
                        {
                            if (reader.IsEmptyElement)
                                continue;

                            if (!reader.Read())
                                continue;

                            if (!reader.IsStartElement())
                                continue;

                            LinkedTypesPairConfiguration = XmlTools.CreateFromReader<LinkedObjectTypesPair>(reader);
                            break;
                        }
                    case connection1Tag:
                        {
                            if (reader.IsEmptyElement)
                                continue;

                            if (!reader.Read())
                                continue;

                            if (!reader.IsStartElement())
                                continue;

                            // Connections are parsed in the Connection52 shape and passed through
                            // MigrationUtils.FixConnection50 with false to obtain the Connection
                            // stored in the slot.
                            connection1 = MigrationUtils.FixConnection50(XmlTools.CreateFromReader<Connection52>(reader), false);
                            break;
                        }
                    case connection2Tag:
                        {
                            if (reader.IsEmptyElement)
                                continue;

                            if (!reader.Read())
                                continue;

                            if (!reader.IsStartElement())
                                continue;

                            connection2 = MigrationUtils.FixConnection50(XmlTools.CreateFromReader<Connection52>(reader), false);
                            break;
                        }

                    case connectorConfig1Tag:
                        {
                            if (reader.IsEmptyElement)
                                continue;

                            if (!reader.Read())
                                continue;

                            if (!reader.IsStartElement())
                                continue;

                            // Converts by round trip: the QCConnectorInfo50 object is written back
                            // to an XML string, which is then read again as QcConnectorInfo, so
                            // the new type is filled from the read type's XML form.
                            QCConnectorInfo50 connInfo50 = XmlTools.CreateFromReader<QCConnectorInfo50>(reader);
                            string connInfoXml = XmlTools.GetXmlRepresentation(connInfo50);

                            connectorConfig1 = XmlTools.CreateFromXmlString<QcConnectorInfo>(connInfoXml);
                            break;
                        }
                    case connectorConfig2Tag:
                        {
                            if (reader.IsEmptyElement)
                                continue;

                            if (!reader.Read())
                                continue;

                            if (!reader.IsStartElement())
                                continue;

                            QCConnectorInfo50 connInfo50 = XmlTools.CreateFromReader<QCConnectorInfo50>(reader);
                            string connInfoXml = XmlTools.GetXmlRepresentation(connInfo50);

                            connectorConfig2 = XmlTools.CreateFromXmlString<QcConnectorInfo>(connInfoXml);

                            break;
                        }


                    case usedAttrs1Tag:
                        {
                            if (reader.IsEmptyElement)
                                continue;

                            if (!reader.Read())
                                continue;

                            if (!reader.IsStartElement())
                                continue;

                            // ReadOuterXml takes the whole child element as text and moves the
                            // reader past it. The Replace rewrites type="ObjectReference" to
                            // type="String" isObjectReference="true" before parsing as
                            // AttributeSchemaCollection. The match is exact text, so other spacing
                            // or quoting is left as it is.
                            string usedAttributesXml1 = reader.ReadOuterXml();
                            usedAttributesXml1 = usedAttributesXml1.Replace(@"type=""ObjectReference""", @"type=""String"" isObjectReference=""true""");

                            // The key is the object type that the types pair lists for
                            // connection1, so typesPair and connection1 must appear earlier in the
                            // input; if either is still null, this line fails. A second usedAttrs1
                            // element replaces the first under the same key.
                            string objectType = LinkedTypesPairConfiguration.ObjectType[this.connection1.Id];
                            
                            usedAttributes1[objectType] = XmlTools.CreateFromXmlString<AttributeSchemaCollection>(usedAttributesXml1);
                            break;
                        }
                    case usedAttrs2Tag:
                        {
                            if (reader.IsEmptyElement)
                                continue;

                            if (!reader.Read())
                                continue;

                            if (!reader.IsStartElement())
                                continue;

                            string usedAttributesXml2 = reader.ReadOuterXml();
                            usedAttributesXml2 = usedAttributesXml2.Replace(@"type=""ObjectReference""", @"type=""String"" isObjectReference=""true""");

                            // Same rule for connection2: typesPair and connection2 must already
                            // have been read.
                            string objectType = LinkedTypesPairConfiguration.ObjectType[this.connection2.Id];

                            usedAttributes2[objectType] = XmlTools.CreateFromXmlString<AttributeSchemaCollection>(usedAttributesXml2);

                            break;
                        }

                    case attrsForImport1Tag:
                        {
                            if (reader.IsEmptyElement)
                                continue;

                            if (!reader.Read())
                                continue;

                            if (!reader.IsStartElement())
                                continue;

                            // Keyed the same way as usedAttrs1. The value is a fresh
                            // QcAttributeNameCollection that XmlTools.ReadInOuterScope fills
                            // through SerializationHelper.ReadXml.
                            string objectType = LinkedTypesPairConfiguration.ObjectType[this.connection1.Id];

                            attributesForImport1[objectType] = XmlTools.ReadInOuterScope<QcAttributeNameCollection>(
                                reader,
                                new QcAttributeNameCollection(),
                                (XmlReader r, QcAttributeNameCollection col) => SerializationHelper.ReadXml(col, r)
                            );

                            break;
                        }
                    case attrsForImport2Tag:
                        {
                            if (reader.IsEmptyElement)
                                continue;

                            if (!reader.Read())
                                continue;

                            if (!reader.IsStartElement())
                                continue;

                            string objectType = LinkedTypesPairConfiguration.ObjectType[this.connection2.Id];

                            attributesForImport2[objectType] = XmlTools.ReadInOuterScope<QcAttributeNameCollection>(
                                reader,
                                new QcAttributeNameCollection(),
                                (XmlReader r, QcAttributeNameCollection col) => SerializationHelper.ReadXml(col, r)
                            );

                            break;
                        }

                    default:
                        {
                            // Unknown names only log a warning and reading goes on, so extra
                            // elements do not stop the load.
                            log.Warn(@"XmlNode '{0}' is unknown!", reader.Name);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Wraps everything in a mappingRunConfig element and writes each part only when set. The
        /// order is typesPair, connections, connector configs, used attributes, then attributes for
        /// import, which lets ReadXml find the types pair and connections before it keys the
        /// attribute entries. Empty dictionaries write nothing.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(mappingRunConfigTag);


            if (LinkedTypesPairConfiguration != null)
            {
                writer.WriteStartElement(typesPairTag);
                LinkedTypesPairConfiguration.WriteXml(writer);
                writer.WriteEndElement();
            }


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


            // Writes one usedAttrs1 element per dictionary entry, each tagged with its object
            // type; for example, two object types give two sibling elements.
            foreach (var pair in usedAttributes1)
            {
                writer.WriteStartElement(usedAttrs1Tag);
                writer.WriteAttributeString(objectTypeAttrName, pair.Key);

                pair.Value.WriteXml(writer);

                writer.WriteEndElement();
            }

            foreach (var pair in usedAttributes2)
            {
                writer.WriteStartElement(usedAttrs2Tag);
                writer.WriteAttributeString(objectTypeAttrName, pair.Key);

                pair.Value.WriteXml(writer);

                writer.WriteEndElement();
            }


            // Import name collections are written through SerializationHelper.WriteXml, matching
            // the SerializationHelper.ReadXml call that reads them back.
            foreach (var pair in attributesForImport1)
            {
                writer.WriteStartElement(attrsForImport1Tag);
                writer.WriteAttributeString(objectTypeAttrName, pair.Key);

                SerializationHelper.WriteXml(pair.Value, writer);

                writer.WriteEndElement();
            }

            foreach (var pair in attributesForImport2)
            {
                writer.WriteStartElement(attrsForImport2Tag);
                writer.WriteAttributeString(objectTypeAttrName, pair.Key);

                SerializationHelper.WriteXml(pair.Value, writer);

                writer.WriteEndElement();
            }


            writer.WriteEndElement();
        }

        #endregion
    }
}
