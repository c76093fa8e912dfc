/*
 * Reads and writes a QcAttributeNameCollection as XML of the form <attributes><attr
 * name="x"/>…</attributes>, one attr element per name.
 */
using System.Xml;
using NLog;
using JalneBex.ConnectorModel;

namespace JalneBex.Common
{
    public static class QcAttributeNameCollectionSerializer
    {
        private const string attributesTag = "attributes";
        private const string attrTag = "attr";
        private const string nameAttributeName = "name";

        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public static void ReadXml(this QcAttributeNameCollection collection, XmlReader reader)
        {
            // Reads to the end of the reader, not just to the end of the attributes element, so
            // any later content is consumed as well.
            while (reader.Read())
            {
                // Only elements count; end tags, text and whitespace are skipped.
                if (reader.NodeType != XmlNodeType.Element)
                    continue;

                switch (reader.Name)
                {
                    // The wrapper element itself carries no data.
                    case attributesTag:
                        break;
                    case attrTag:
                        // An attr element without a name attribute adds nothing.
                        if (reader.MoveToAttribute(nameAttributeName))
                            collection.Add(reader.ReadContentAsString());
                        break;
                    default:
                        // Unknown elements are logged; their children are still visited by the
                        // loop.
                        log.Warn("XmlNode '{0}' is unknown!", reader.Name);
                        break;
                }
            }
        }

        public static void WriteXml(this QcAttributeNameCollection collection, XmlWriter writer)
        {
            writer.WriteStartElement(attributesTag);
            foreach (string name in collection)
            {
                writer.WriteStartElement(attrTag);
                writer.WriteAttributeString(nameAttributeName, name);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }
}
