/*
 * Holds a run configuration for two linked object types that sit on two connections. Each side has
 * a connection, connector info, used attribute schemas and attributes for import, kept in fields
 * numbered 1 and 2. The lookup methods pick a side by comparing the requested id with
 * connection1's Id and then connection2's Id, and return null when neither matches.
 * SetOneSideConfig fills one side by matching the pair's Connection1Id or Connection2Id, so
 * LinkedTypesPairConfiguration must be set before it is called. WriteXml emits a mappingRunConfig
 * element with one child section per non-null part, and ReadXml reads those sections back in any
 * order.
 */
using System;
using System.Xml;
using NLog;
using System.Xml.Serialization;
using System.Xml.Schema;
using JalneBex.ConnectorModel;
using JalneBex.Common.Schema;
using JalneBex.Common.Configuration;
using JalneBex.ServiceModel;

namespace JalneBex
{
    using JalneBex.Common;
    using JalneBex.ServiceModel.DataContracts;

    namespace SyncHistory
    {

        public class MappingRunConfigurationImpl : IMappingRunConfiguration, ISyncRunConfiguration, IXmlSerializable
        {
            /// <summary>
            /// These tag names are shared by WriteXml and ReadXml, so renaming one changes the
            /// format; existing XML that uses the old name would then fall into ReadXml's default
            /// branch and be logged as unknown.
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

            /// <summary>
            /// Used only by ReadXml, to warn about elements it does not recognise.
            /// </summary>
            private static readonly Logger log = LogManager.GetCurrentClassLogger();

            /// <summary>
            /// Leaves every part null; XmlSerializer needs a parameterless constructor to create an
            /// IXmlSerializable type before calling ReadXml.
            /// </summary>
            public MappingRunConfigurationImpl()
            {
            }

            /// <summary>
            /// The pair is copied first because every per-side query below asks `from` by the
            /// pair's Connection1Id and Connection2Id; if `from` returns a null pair, the next line
            /// throws NullReferenceException. Whatever `from` returns for each id, null included,
            /// is stored as is.
            /// </summary>
            public MappingRunConfigurationImpl( IMappingRunConfiguration from )
            {
                this.LinkedTypesPairConfiguration = from.LinkedTypesPairConfiguration;
                this.connection1 = from.Connection(LinkedTypesPairConfiguration.Connection1Id);
                this.connection2 = from.Connection(LinkedTypesPairConfiguration.Connection2Id);
                this.connectorConfig1 = from.ConnectorConfig(LinkedTypesPairConfiguration.Connection1Id);
                this.connectorConfig2 = from.ConnectorConfig(LinkedTypesPairConfiguration.Connection2Id);
                this.usedAttributes1 = from.UsedAttributes(LinkedTypesPairConfiguration.Connection1Id);
                this.usedAttributes2 = from.UsedAttributes(LinkedTypesPairConfiguration.Connection2Id);
                this.attributesForImport1 = from.AttributesForImport(LinkedTypesPairConfiguration.Connection1Id);
                this.attributesForImport2 = from.AttributesForImport(LinkedTypesPairConfiguration.Connection2Id);
            }

            #region IMappingRunConfiguration Members

            /// <summary>
            /// The pair's two connection ids decide which side SetOneSideConfig fills; the lookup
            /// methods below do not read it and compare against the stored connections' Ids
            /// instead.
            /// </summary>
            public LinkedObjectTypesPair LinkedTypesPairConfiguration
            {
                get { return _linkedTypesPairConfiguration; }
                set { _linkedTypesPairConfiguration = value; }
            }

            /// <summary>
            /// Example: if connection1 is null and the id equals connection2.Id, connection2 is
            /// returned. If both connections carry the same Id, side 1 always wins.
            /// </summary>
            public Connection Connection( Guid connectionId )
            {
                if (connection1 != null && connection1.Id == connectionId)
                {
                    return connection1;
                }
                else if (connection2 != null && connection2.Id == connectionId)
                {
                    return connection2;
                }
                else return null;
            }

            /// <summary>
            /// The side is chosen through the connection fields, not through the connector configs,
            /// so connectorConfig1 cannot be reached while connection1 is null, even if it was set.
            /// </summary>
            public ConnectorInfo ConnectorConfig( Guid connectionId )
            {
                if (connection1 != null && connection1.Id == connectionId)
                {
                    return connectorConfig1;
                }
                else if (connection2 != null && connection2.Id == connectionId)
                {
                    return connectorConfig2;
                }
                else return null;
            }

            /// <summary>
            /// Same side selection as Connection: an id that matches neither stored connection
            /// gives null.
            /// </summary>
            public AttributeSchemaCollection UsedAttributes( Guid connectionId )
            {
                if (connection1 != null && connection1.Id == connectionId)
                {
                    return usedAttributes1;
                }
                else if (connection2 != null && connection2.Id == connectionId)
                {
                    return usedAttributes2;
                }
                else return null;

            }
            /// <summary>
            /// Same side selection as Connection; returns null when no stored connection has this
            /// Id.
            /// </summary>
            public QcAttributeNameCollection AttributesForImport( Guid connectionId )
            {
                if (connection1 != null && connection1.Id == connectionId)
                {
                    return attributesForImport1;
                }
                else if (connection2 != null && connection2.Id == connectionId)
                {
                    return attributesForImport2;
                }
                else return null;
            }
            

            #endregion

            /// <summary>
            /// Replaces all four parts of the matched side, null arguments included. A null
            /// connection throws NullReferenceException on the Id check. If Connection1Id equals
            /// Connection2Id, only side 1 can ever be filled.
            /// </summary>
            public void SetOneSideConfig( Connection connection, ConnectorInfo connectorConfig, AttributeSchemaCollection usedAttributes, QcAttributeNameCollection attributesForImport )
            {
                if (LinkedTypesPairConfiguration == null)
                {
                    throw new InvalidOperationException( "LinkedTypesPairConfiguration property is not initialized." );
                }
                // Matching uses the pair's ids, so a connection is accepted only if it belongs to
                // the configured pair.
                if (connection.Id == LinkedTypesPairConfiguration.Connection1Id)
                {
                    connection1 = connection;
                    connectorConfig1 = connectorConfig;
                    usedAttributes1 = usedAttributes;
                    attributesForImport1 = attributesForImport;
                }
                else if (connection.Id == LinkedTypesPairConfiguration.Connection2Id)
                {
                    connection2 = connection;
                    connectorConfig2 = connectorConfig;             
                    usedAttributes2 = usedAttributes;
                    attributesForImport2 = attributesForImport;
                }
                else
                {
                    // A connection that belongs to neither side is rejected, and no field is
                    // changed.
                    throw new InvalidOperationException( "invalid connection.Id" );
                }
            }

            #region IXmlSerializable Members

            /// <summary>
            /// Returning null is what IXmlSerializable expects from this method.
            /// </summary>
            public XmlSchema GetSchema()
            {
                return null;
            }

            /// <summary>
            /// Walks every element up to the end of the mappingRunConfig element and dispatches on its name, so the
            /// order of the sections does not matter and any section left out keeps its current
            /// value.
            /// </summary>
            public void ReadXml( XmlReader reader )
            {
                // The starting depth and node type are kept so that, once the object's own element
                // has been read, the loop can decide whether to consume the enclosing element's
                // end tag too.
                int startDepth = reader.Depth;
                bool startedOnElement = reader.NodeType == XmlNodeType.Element;
                while (reader.Read())
                {
                    // A self-closing `<mappingRunConfig/>` also counts as the end, so an empty
                    // configuration stops at once and reads nothing. Empty section tags such as
                    // `<connection1/>` have other names, so they do not end the loop.
                    bool closesWrapper = reader.NodeType == XmlNodeType.EndElement
                        || (reader.NodeType == XmlNodeType.Element && reader.IsEmptyElement);
                    if (closesWrapper && reader.Name == mappingRunConfigTag)
                    {
                        // Stop at the end of this object's element and also consume the
                        // enclosing element's end tag when the reader started on it.
                        reader.Read();
                        // Example: the reader starts on `<Config>` at depth 1, which wraps
                        // `<mappingRunConfig>`. After `</mappingRunConfig>`, MoveToContent lands
                        // on `</Config>` at depth 1, which equals startDepth, so that end tag is
                        // consumed as well.
                        if (startedOnElement && reader.MoveToContent() == XmlNodeType.EndElement && reader.Depth == startDepth)
                        {
                            reader.Read();
                        }
                        break;
                    }
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.Name)
                        {
                            // Reached when the reader started on an outer element; the opening tag
                            // itself carries no data.
                            case mappingRunConfigTag:
                                continue;
                            case typesPairTag:
                                // An empty section tag leaves the current value in place.
                                // Otherwise the reader steps into the section, and deserialisation
                                // runs only when a child start element follows, which is the
                                // single element WriteXml puts there.
                                if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())
                                {
                                    LinkedTypesPairConfiguration = XmlTools.CreateFromReader<LinkedObjectTypesPair>(reader);
                                }
                                continue;
                            case connection1Tag:
                                if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())
                                {
                                    connection1 = XmlTools.CreateFromReader<Connection>(reader);
                                }
                                continue;
                            case connection2Tag:
                                if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())
                                {
                                    connection2 = XmlTools.CreateFromReader<Connection>(reader);
                                }
                                continue;
                            case connectorConfig1Tag:
                                if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())
                                {
                                    connectorConfig1 = XmlTools.CreateFromReader<ConnectorInfo>(reader);
                                }
                                continue;
                            case connectorConfig2Tag:
                                if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())
                                {
                                    connectorConfig2 = XmlTools.CreateFromReader<ConnectorInfo>(reader);
                                }
                                continue;
                            case usedAttrs1Tag:
                                if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())
                                {
                                    usedAttributes1 = XmlTools.CreateFromReader<AttributeSchemaCollection>(reader);
                                }
                                continue;
                            case usedAttrs2Tag:
                                if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())
                                {
                                    usedAttributes2 = XmlTools.CreateFromReader<AttributeSchemaCollection>(reader);
                                }
                                continue;
                            case attrsForImport1Tag:
                                if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())
                                {
                                    // A new, empty collection is handed in on each read, and
                                    // QcAttributeNameCollectionSerializer fills it from the
                                    // section's child.
                                    attributesForImport1 = XmlTools.ReadInOuterScope(reader, new QcAttributeNameCollection(),
                                        (r, col) => QcAttributeNameCollectionSerializer.ReadXml( col, r ));
                                }
                                continue;
                            case attrsForImport2Tag:
                                if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())
                                {
                                    // Same handling as side 1, with the result stored for side 2.
                                    attributesForImport2 = XmlTools.ReadInOuterScope(reader, new QcAttributeNameCollection(),
                                        (r, col) => QcAttributeNameCollectionSerializer.ReadXml(col, r));
                                }
                                continue;
                            default:
                                // The unknown element is only logged; the loop then reads into it,
                                // so any children it has are dispatched by name like top-level
                                // sections.
                                log.Warn("XmlNode '{0}' is unknown!", reader.Name);
                                continue;
                        }//switch
                    }
                }
            }

            /// <summary>
            /// Writes its own mappingRunConfig wrapper, which ReadXml uses as its stop marker.
            /// Sections come in a fixed order, and a null part is left out entirely. For example,
            /// reading back into a fresh object leaves a part that was null at write time as null.
            /// </summary>
            public void WriteXml( XmlWriter writer )
            {
                writer.WriteStartElement(mappingRunConfigTag);
                if (LinkedTypesPairConfiguration != null)
                {
                    writer.WriteStartElement(typesPairTag);
                    // Each part writes its content inside its section tag; ReadXml expects that
                    // content to begin with one child start element.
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
                if (usedAttributes1 != null)
                {
                    writer.WriteStartElement(usedAttrs1Tag);
                    usedAttributes1.WriteXml(writer);
                    writer.WriteEndElement();
                }
                if (usedAttributes2 != null)
                {
                    writer.WriteStartElement(usedAttrs2Tag);
                    usedAttributes2.WriteXml(writer);
                    writer.WriteEndElement();
                }
                if (attributesForImport1 != null)
                {
                    writer.WriteStartElement(attrsForImport1Tag);
                    // The attributes for import go through the same serializer that ReadXml uses
                    // for them, so the two formats stay in step.
                    QcAttributeNameCollectionSerializer.WriteXml(attributesForImport1, writer);
                    writer.WriteEndElement();
                }
                if (attributesForImport2 != null)
                {
                    writer.WriteStartElement(attrsForImport2Tag);
                    QcAttributeNameCollectionSerializer.WriteXml(attributesForImport2, writer);
                    writer.WriteEndElement();
                }
                // Closes mappingRunConfig; without this end tag, ReadXml would not find its stop
                // point.
                writer.WriteEndElement();
            }
            #endregion

            /// <summary>
            /// Side 1 and side 2 fields are paired by their number. SetOneSideConfig decides which
            /// number a connection gets, from the pair's Connection1Id and Connection2Id.
            /// </summary>
            Connection connection1;
            Connection connection2;

            ConnectorInfo connectorConfig1;
            ConnectorInfo connectorConfig2;

            AttributeSchemaCollection usedAttributes1;
            AttributeSchemaCollection usedAttributes2;

            QcAttributeNameCollection attributesForImport1;
            QcAttributeNameCollection attributesForImport2;

            /// <summary>
            /// Backing field for LinkedTypesPairConfiguration; it stays null until it is set or
            /// read from XML.
            /// </summary>
            LinkedObjectTypesPair _linkedTypesPairConfiguration;
        }

    }
}
