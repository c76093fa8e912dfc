using System;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Torritix.QuickConnect.ServiceModel
{
	/// <summary>
	/// ObjectType can be set only through ReadXml and stays an empty string when no element is
	/// found.
	/// </summary>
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
            // Like the deprovision entry, it reads to the end of the reader and the last
            // ObjectType element wins.
            if (reader.ReadToFollowing("PasswordSourceConfigurationEntry"))
			{
				while (reader.Read())
				{
					if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "ObjectType")
					{
						this.objectType = reader.ReadString();
					}
				}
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
