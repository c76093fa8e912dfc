/*
 * Reads and writes one XML entry that carries an object type and a deprovision attribute name,
 * both defaulting to empty strings. WriteXml emits a DeprovisionConfigurationEntry element with
 * ObjectType and DeprovisionAttr children. ReadXml searches forward for that element and copies
 * those two children back into the fields.
 */
using System;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Torritix.QuickConnect.ServiceModel
{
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
			// Reads the next DeprovisionConfigurationEntry element up to its end element;
			// if the element is absent nothing changes.
			int wrapperDepth = reader.NodeType == System.Xml.XmlNodeType.Element ? reader.Depth : -1;
			if (reader.ReadToFollowing("DeprovisionConfigurationEntry"))
			{
				int depth = reader.Depth;
				bool isEmpty = reader.IsEmptyElement;
				// An empty entry element has no children and no separate end tag, so the loop is
				// skipped and both fields keep their current values.
				while (!isEmpty && reader.Read())
				{
					// Stops only on the entry's own end tag. ReadString leaves the reader on a
					// child's end tag, which sits one level deeper.
					if (reader.NodeType == System.Xml.XmlNodeType.EndElement && reader.Depth == depth)
					{
						break;
					}
					if (reader.NodeType == System.Xml.XmlNodeType.Element)
					{
						if (reader.Name == "ObjectType")
						{
							this.objectType = reader.ReadString();
						}
                        else if (reader.Name == "DeprovisionAttr")
                        {
                            this.deprovisionAttr = reader.ReadString();
                        }
					}
				}
				// Steps past the entry's end tag, or past the empty entry element.
				reader.Read();
				// If the next node closes the wrapper, it is consumed too, so the caller resumes
				// after the whole wrapper.
				if (reader.NodeType == System.Xml.XmlNodeType.EndElement && reader.Depth == wrapperDepth)
				{
					reader.Read();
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
