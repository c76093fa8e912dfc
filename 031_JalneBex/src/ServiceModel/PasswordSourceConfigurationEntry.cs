using System;
using System.Xml;
using JalneBex.Common;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace JalneBex.ServiceModel
{
    [Serializable]
    public class PasswordSourceConfigurationEntry : IXmlSerializable
    {
        string _objectType = string.Empty;

        public string ObjectType { get { return _objectType; } }

        #region IXmlSerializable Members
        
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // ReadToFollowing skips ahead to the first PasswordSourceConfigurationEntry element;
            // if there is none, ObjectType stays empty.
            if (reader.ReadToFollowing("PasswordSourceConfigurationEntry"))
            {
                // Reads to the end of the input rather than to the entry's end tag, so an
                // ObjectType element appearing after this entry would also be taken, and the last
                // one read wins.
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "ObjectType")
                            _objectType = reader.ReadString();
                    }
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("PasswordSourceConfigurationEntry");
            // WriteXml opens its own wrapper element, which is why ReadXml searches for that name
            // before looking for ObjectType.
            writer.WriteElementString("ObjectType", _objectType);
            writer.WriteEndElement();
        }

        #endregion
    }
}
