/*
 * Describes one attribute of a schema class: a name and display name held by the base, a value
 * type that defaults to String and a single-valued flag that defaults to true. It is built either
 * from a definition or by reading XML. WriteXml writes an "a" element that leaves out both
 * defaults, and ReadXml restores them by keeping the field initializers when those XML attributes
 * are absent.
 */
using System;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using NLog;
using JalneBex.ConnectorModel;
namespace JalneBex.Common.Schema
{
    public class AttributeSchema : SchemaObject, IXmlSerializable
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
    
        private QcAttributeType type = QcAttributeType.String;
        private bool isSingleValued = true;

        public AttributeSchema()
        {
        }

        /// <summary>
        /// Copies the name, display name, type and single-valued flag out of the definition.
        /// </summary>
        internal AttributeSchema(AttributeSchemaDefinition definition) :
            base(definition.Name, definition.DisplayName)
        {
            this.type = definition.Type;
            this.isSingleValued = definition.IsSingleValued;
        }

        public QcAttributeType Type
        {
            get { return type; }
        }

        public bool IsSingleValued
        {
            get { return isSingleValued; }
        }

        /// <summary>
        /// Serializes this object as xml string
        /// </summary>
        public string XmlRepresentation
        {
            get { return XmlTools.GetXmlRepresentation(this); }
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Reads until the reader has no more nodes. Elements with any name other than "a" are
            // skipped silently, and node types other than element, text, end element and
            // declaration are logged as warnings.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "a":
                                ReadXmlAttributes(reader);
                                if (reader.MoveToAttribute("type"))
                                {
                                    string typeAttributeValue = reader.ReadContentAsString();
                                    // Enum.Parse is case-sensitive here and throws on a name that
                                    // QcAttributeType lacks, so a bad type value stops the whole
                                    // read.
                                    this.type = (QcAttributeType)Enum.Parse(typeof(QcAttributeType), typeAttributeValue);
                                }
                                if (reader.MoveToAttribute("isSingleValued"))
                                {
                                    string singleValuedAttributeValue = reader.ReadContentAsString();
                                    // Boolean.Parse accepts the "True"/"False" text that WriteXml
                                    // produces, in any letter case, and throws on anything else.
                                    this.isSingleValued = Boolean.Parse(singleValuedAttributeValue);
                                }
                                break;
                        }
                        break;
                    case XmlNodeType.Text:
                    case XmlNodeType.EndElement:
                    case XmlNodeType.XmlDeclaration:
                        break;
                    default:
                        log.Warn("XmlNode '{0}' is unknown!", reader.Name);
                        break;
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("a");
            WriteXmlAttributes(writer);
            // Example: a multi-valued attribute of type String writes only isSingleValued="False"
            // alongside the base attributes.
            if (type != QcAttributeType.String)
            {
                writer.WriteAttributeString("type", type.ToString());
            }
            if (isSingleValued != true)
            {
                writer.WriteAttributeString("isSingleValued", isSingleValued.ToString());
            }
            writer.WriteEndElement();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
