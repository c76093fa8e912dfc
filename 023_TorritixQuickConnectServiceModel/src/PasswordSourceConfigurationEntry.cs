/*
 * Reads and writes one XML entry that names the object type used as a password source, with an
 * empty string by default. WriteXml emits a PasswordSourceConfigurationEntry element with an
 * ObjectType child, and ReadXml finds that element and copies the child's text back.
 */
using System;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Torritix.QuickConnect.ServiceModel
{
	[Serializable]
	public class PasswordSourceConfigurationEntry : IXmlSerializable
	{
		private string objectType = String.Empty;

		public string ObjectType
		{
			get
			{
				return objectType;
			}
		}

		#region IXmlSerializable Members

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(System.Xml.XmlReader reader)
		{
            // It reads to the end of the enclosing element and the last
            // ObjectType element wins.
            int depth = reader.Depth;
            // If no such element follows, the field keeps its value and the reader ends past the
            // remaining input.
            if (reader.ReadToFollowing("PasswordSourceConfigurationEntry"))
			{
				// Loops while nodes are deeper than the starting wrapper. The first node back at
				// the wrapper's depth, its end tag, ends the loop.
				while (reader.Read() && reader.Depth > depth)
				{
					if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "ObjectType")
					{
						// ReadString leaves the reader on the child's end tag, and the next Read
						// continues from there.
						this.objectType = reader.ReadString();
					}
				}
				// Steps past the wrapper's end tag so the caller resumes after it.
				reader.Read();
			}
		}

		public void WriteXml(System.Xml.XmlWriter writer)
		{
            writer.WriteStartElement("PasswordSourceConfigurationEntry");

			writer.WriteElementString("ObjectType", this.objectType);

			writer.WriteEndElement();
		}

		#endregion
	}
}
