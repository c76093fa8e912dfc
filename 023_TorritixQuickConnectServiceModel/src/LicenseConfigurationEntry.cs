// ReSharper disable once CheckNamespace

using System;

using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

// ReSharper disable once CheckNamespace
namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Carries one object type name for license configuration; ObjectType has no setter and changes
    /// only through ReadXml.
    /// </summary>
    [Serializable]
    public class LicenseConfigurationEntry : IXmlSerializable
    {
        public LicenseConfigurationEntry()
        {
        }


        public string ObjectType
        {
            get { return objectType; }
        }

        #region IXmlSerializable members

        public XmlSchema GetSchema()
        {
            return null;
        }


        public void ReadXml(XmlReader reader)
        {
            // ReadToFollowing searches forward for the first LicenseConfigurationEntry element at
            // any depth; if there is none, ObjectType keeps its empty default.
            if (reader.ReadToFollowing("LicenseConfigurationEntry"))
            {
                // Reads until the reader is exhausted rather than stopping at the entry's end tag,
                // and a later ObjectType element replaces an earlier one.
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "ObjectType")
                        {
                            objectType = reader.ReadString();
                        }
                    }
                }
            }
        }


        public void WriteXml(XmlWriter writer)
        {
            // The entry writes its own LicenseConfigurationEntry element inside the serializer's
            // wrapper, and that element is what ReadToFollowing looks for.
            writer.WriteStartElement("LicenseConfigurationEntry");
            writer.WriteElementString("ObjectType", objectType);
            writer.WriteEndElement();
        }

        #endregion

        #region Data Members

        private string objectType = String.Empty;

        #endregion
    }
}
