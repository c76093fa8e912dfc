/*
 * Base for configuration objects that serialize themselves to XML. Clone returns the concrete type
 * by writing this object to an XML string and reading a new one back, so any state WriteXml omits
 * is lost.
 */
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace JalneBex.Common.Configuration
{
	public abstract class ConfigurationObject<TypeOf> : IXmlSerializable where TypeOf : ConfigurationObject<TypeOf>, new()
	{
		public abstract void ReadXml(XmlReader reader);
		public abstract void WriteXml(XmlWriter writer);

		public string XmlRepresentation
		{
			get
			{
				return XmlTools.GetXmlRepresentation(this);
			}
		}

		public TypeOf Clone()
		{
			return XmlTools.CreateFromXmlString<TypeOf>(XmlRepresentation);
		}

		public System.Xml.Schema.XmlSchema GetSchema()
		{
			return null;
		}
	}
}
