using System;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Values can only be set by reading XML, since the properties have no setters. Both default to
    /// empty strings, so a missing element leaves an empty string.
    /// </summary>
    [Serializable]
	public class DeprovisionConfigurationEntry : IXmlSerializable
	{
        private string objectType = String.Empty;
        private string deprovisionAttr = String.Empty;

		public string ObjectType
		{
			get
			{
				return objectType;
			}
		}

        public string DeprovisionAttr
        {
            get
            {
                return deprovisionAttr;
            }
        }

		#region IXmlSerializable Members

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(System.Xml.XmlReader reader)
		{
			// Reads from the next DeprovisionConfigurationEntry element to the end of the reader;
			// if the element is absent nothing changes.
			if (reader.ReadToFollowing("DeprovisionConfigurationEntry"))
			{
				while (reader.Read())
				{
					if (reader.NodeType == System.Xml.XmlNodeType.Element)
					{
						if (reader.Name == "ObjectType")
						{
							// When an element appears more than once, the last one read wins.
							this.objectType = reader.ReadString();
						}
                        else if (reader.Name == "DeprovisionAttr")
                        {
                            this.deprovisionAttr = reader.ReadString();
                        }
					}
				}
			}
		}

		public void WriteXml(System.Xml.XmlWriter writer)
		{
			writer.WriteStartElement("DeprovisionConfigurationEntry");

			writer.WriteElementString("ObjectType", this.objectType);
            writer.WriteElementString("DeprovisionAttr", this.deprovisionAttr);

			writer.WriteEndElement();
		}

		#endregion
	}
}
