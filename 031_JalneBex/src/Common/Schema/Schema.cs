/*
 * A top-level container for class schemas that answers lookups by class name and serializes as a
 * "schema" root around a "classes" element. Classes enter only through AddClass, either from
 * SchemaBuilder or while ReadXml runs. SchemaBuilder calls MakeReadOnly once building is finished,
 * and after that AddClass throws.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

using NLog;

using JalneBex.ConnectorModel;


namespace JalneBex.Common.Schema
{
    public sealed class Schema : IXmlSerializable
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private ClassSchemaCollection classes = new ClassSchemaCollection();

        public Schema()
        {
        }

        /// <summary>
        /// The lookup ignores letter case and returns null rather than throwing for an unknown
        /// name.
        /// </summary>
        public ClassSchema GetClass(string name)
        {
            ClassSchema classSchema;
            classes.TryGetValue(name, out classSchema);
            return classSchema;
        }

        public bool ContainsClass(string name)
        {
            return classes.Contains(name);
        }

        public ClassSchemaCollection AllClasses
        {
            get { return classes; }
        }

        /// <summary>
        /// Returns list of all attributes from all classes
        /// </summary>
        /// <value>The all attributes.</value>
        public AttributeSchemaCollection AllAttributes
        {
            // Builds a fresh, writable collection on every call by walking the classes in order;
            // the first attribute seen with a given name wins, compared without regard to case.
            // Example: if class "User" has "mail" and class "Group" has "Mail", only User's "mail"
            // appears. The items are the same objects the classes hold.
            get
            {
                var attributeCollection = new AttributeSchemaCollection();

                foreach (ClassSchema classSchema in classes)
                {
                    foreach (AttributeSchema attribute in classSchema.Attributes)
                    {
                        if (!attributeCollection.Contains(attribute.Name))
                            attributeCollection.Add(attribute);
                    }
                }

                return attributeCollection;
            }
        }

        /// <summary>
        /// Returns xml representation of the schema
        /// </summary>
        public string XmlRepresentation
        {
            get { return XmlTools.GetXmlRepresentation(this); }
        }

        internal void AddClass(ClassSchema classSchema)
        {
            // Throws ArgumentException for a duplicate name and InvalidOperationException once
            // MakeReadOnly has run.
            classes.Add(classSchema);
        }

        internal void MakeReadOnly()
        {
            classes.MakeReadOnly();
        }

        #region IXmlSerializable Members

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
                            case "schema":
                                // Do nothing. <root>
                                break;
                            case "classes":
                                // Classes are parsed into a temporary collection and then added
                                // one by one, so a name already present in this schema throws
                                // ArgumentException.
                                ClassSchemaCollection classSchemaCollection =
                                    XmlTools.CreateFromReader<ClassSchemaCollection>(reader);
                                foreach (ClassSchema classSchema in classSchemaCollection)
                                    AddClass(classSchema);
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
            writer.WriteStartElement("schema");
            classes.WriteXml(writer);
            writer.WriteEndElement();
        }

        #endregion
    }
}
