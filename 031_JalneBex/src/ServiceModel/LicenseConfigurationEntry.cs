/*
 * Reads and writes a single object-type value as XML through IXmlSerializable. WriteXml emits a
 * LicenseConfigurationEntry element holding an ObjectType element. ReadXml finds the first
 * LicenseConfigurationEntry element and takes the text of the ObjectType elements that follow it.
 */
using System;
using System.Xml.Serialization;

namespace JalneBex.ServiceModel
{
    [Serializable]
    public class LicenseConfigurationEntry : System.Xml.Serialization.IXmlSerializable
    {
        /// <summary>
        /// Stays empty unless ReadXml finds an ObjectType element; it has no setter.
        /// </summary>
        private string objectType = string.Empty;
        public string ObjectType
        {
            get
            {
                return objectType;
            }
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            if (reader.ReadToFollowing("LicenseConfigurationEntry"))
            {
                // The loop runs until the reader has no nodes left, so when several ObjectType
                // elements follow, the last one read is kept.
                while (reader.Read())
                {
                    if (reader.NodeType == System.Xml.XmlNodeType.Element)
                    {
                        if (reader.Name == "ObjectType") objectType = reader.ReadString();
                    }
                }
            }
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("LicenseConfigurationEntry");
            writer.WriteElementString("ObjectType", objectType);
            writer.WriteEndElement();
        }
    }
}
