/*
 * Holds an object type and a deprovision attribute name, both empty strings until ReadXml fills
 * them, and maps them to and from XML by hand. WriteXml produces a DeprovisionConfigurationEntry
 * element with ObjectType and DeprovisionAttr children, the same names ReadXml looks for. There
 * are no setters, so ReadXml is the only way to load values.
 */
using System;
using System.Xml;

using JalneBex.Common.Collections;

namespace JalneBex.ServiceModel
{
	[Serializable]
	public class DeprovisionConfigurationEntry : System.Xml.Serialization.IXmlSerializable
	{
		#region " member variables "
		private string objectType = string.Empty;
		private string deprovisionAttr = string.Empty;
		#endregion

		#region " construstors "
		public DeprovisionConfigurationEntry()
		{
		}
		#endregion

		#region " public methods "
		public string ObjectType
		{
			get { return objectType; }
		}
		public string DeprovisionAttr
		{
			get { return deprovisionAttr; }
		}

		public System.Xml.Schema.XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(System.Xml.XmlReader reader)
		{
			// Skips forward to the first DeprovisionConfigurationEntry element, then reads the
			// elements nested below the starting element and moves past its end tag; when the
			// element is absent both values stay empty.
			int depth = reader.Depth;
			if (reader.ReadToFollowing("DeprovisionConfigurationEntry"))
			{
				while (reader.Read() && reader.Depth > depth)
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						// Child elements with other names are passed over without error.
						if (reader.Name == "ObjectType")
							objectType = reader.ReadString();
						else if (reader.Name == "DeprovisionAttr")
							deprovisionAttr = reader.ReadString();
					}
				}
				if (reader.NodeType == XmlNodeType.EndElement)
					reader.Read();
			}
		}

		/// <summary>
		/// The element written here is the one ReadXml searches for with ReadToFollowing, so the
		/// two names must stay equal.
		/// </summary>
		public void WriteXml(System.Xml.XmlWriter writer)
		{
			writer.WriteStartElement("DeprovisionConfigurationEntry");
			writer.WriteElementString("ObjectType", objectType);
			writer.WriteElementString("DeprovisionAttr", deprovisionAttr);
			writer.WriteEndElement();
		}

		#endregion
	}
}
