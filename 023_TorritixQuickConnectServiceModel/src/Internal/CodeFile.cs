/*
 * Holds four string settings and writes them as child elements of a CodeFile element, each named
 * after its property through nameof, so renaming a property changes the XML format. ReadXml
 * matches those child names anywhere in the rest of the input and ignores the wrapper element and
 * any other element.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
	public class CodeFile : IXmlSerializable
	{
		public String DataSource { get; set; }
		public String ConfigurationDb { get; set; }
		public String ExecutionDb { get; set; }
		public String EncryptionKey { get; set; }


		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(System.Xml.XmlReader reader)
		{
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					String nodeName = reader.Name;

					switch (nodeName)
					{
						case nameof(DataSource):
							// ReadString returns the element's text content; an element missing
							// from the input leaves its property unchanged, which is null on a new
							// instance.
							DataSource = reader.ReadString();
							break;
						case nameof(ConfigurationDb):
							ConfigurationDb = reader.ReadString();
							break;
						case nameof(ExecutionDb):
							ExecutionDb = reader.ReadString();
							break;
						case nameof(EncryptionKey):
							EncryptionKey = reader.ReadString();
							break;
					}
				}
			}
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement(nameof(CodeFile));

			writer.WriteElementString(nameof(DataSource), DataSource);
			writer.WriteElementString(nameof(ConfigurationDb), ConfigurationDb);
			writer.WriteElementString(nameof(ExecutionDb), ExecutionDb);
			writer.WriteElementString(nameof(EncryptionKey), EncryptionKey);

			writer.WriteEndElement();
		}
	}
}
