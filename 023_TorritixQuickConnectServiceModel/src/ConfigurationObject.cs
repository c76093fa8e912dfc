/*
 * Base for configuration objects that serialize themselves through IXmlSerializable: derived types
 * supply ReadXml and WriteXml, XmlRepresentation passes this object to XmlTools, and Clone builds
 * a new instance of the derived type from that string, so a clone holds only what the XML carries
 * plus constructor defaults.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;


namespace Torritix.QuickConnect.ServiceModel
{
	public abstract class ConfigurationObject<TypeOf> : IXmlSerializable where TypeOf: ConfigurationObject<TypeOf>, new()
	{
		public abstract void ReadXml(XmlReader reader);

		public abstract void WriteXml(XmlWriter writer);

		public String XmlRepresentation
		{
			get
			{
				return XmlTools.GetXmlRepresentation(this);
			}
		}

		public TypeOf Clone()
		{
			return XmlTools.CreateFromXmlString<TypeOf>(this.XmlRepresentation);
		}

		public XmlSchema GetSchema()
		{
			return null;
		}
	}
}
