/*
 * Represents a named class together with its attribute collection, built from a definition or read
 * from a "class" element with an optional nested "attrs" element. MakeReadOnly locks only the
 * attribute collection. WriteXml leaves out "attrs" when there are no attributes, and reading such
 * XML keeps the empty collection that the field initializer created.
 */
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

using NLog;

using JalneBex.ConnectorModel;


namespace JalneBex.Common.Schema
{
    public class ClassSchema : SchemaObject, IXmlSerializable
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private AttributeSchemaCollection attributes = new AttributeSchemaCollection();

        public ClassSchema()
        { 
        }

        /// <summary>
        /// Attribute names that repeat without regard to case throw ArgumentException from the
        /// collection's Add.
        /// </summary>
        internal ClassSchema(ClassSchemaDefinition definition) :
            base(definition.Name, definition.DisplayName)
        {
            foreach (AttributeSchemaDefinition attributeDefinition in definition.Attributes)
            {
                this.attributes.Add(new AttributeSchema(attributeDefinition));
            }
        }

        public AttributeSchemaCollection Attributes
        {
            get { return attributes; }
        }

        public string XmlRepresentation
        {
            get { return XmlTools.GetXmlRepresentation(this); }
        }

        /// <summary>
        /// Locks only the attribute collection, not the name fields held by the base.
        /// </summary>
        internal void MakeReadOnly()
        {
            attributes.MakeReadOnly();
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "class":
                                // The base reads the class element's own name attributes; the
                                // nested "attrs" element arrives later in the same loop.
                                ReadXmlAttributes(reader);
                                break;
                            case "attrs":
                                // Replaces the whole collection rather than merging into it; the
                                // new collection is not read-only until MakeReadOnly is called on
                                // this class.
                                attributes = XmlTools.CreateFromReader<AttributeSchemaCollection>(reader);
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
            writer.WriteStartElement("class");
            WriteXmlAttributes(writer);
            if (attributes.Count != 0)
            {
                attributes.WriteXml(writer);
            }
            writer.WriteEndElement();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
