/*
 * Keeps one DomainImportCookie per domain DN and writes the set as an arsImportCookie element that
 * wraps each domain cookie's own XML. Reading scans forward to that element and builds a cookie
 * from each domainImportCookie child in turn.
 */
namespace Torritix.QuickConnect.Connectors.ArsConnector
{
    using System.Collections.ObjectModel;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

    /// <summary>
    /// A collection of <see cref="DomainImportCookie"/> objects keyed by the domain DN.
    /// </summary>
    internal class ArsImportCookie : KeyedCollection<string, DomainImportCookie>, IXmlSerializable
    {
        /// <summary>
        /// Keys by domain DN, so adding two cookies with the same DN, for example from XML that
        /// repeats one, throws ArgumentException.
        /// </summary>
        protected override string GetKeyForItem(DomainImportCookie item)
        {
            return item.DomainDn;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == "arsImportCookie" && reader.ReadToDescendant("domainImportCookie"))
                        {
                            // The loop ends only when the reader is no longer on a
                            // domainImportCookie start element, so it relies on CreateFromReader
                            // moving past each element it reads.
                            while (reader.IsStartElement("domainImportCookie"))
                            {
                                var domainImportCookie = XmlTools.CreateFromReader<DomainImportCookie>(reader);
                                this.Add(domainImportCookie);
                            }
                        }

                        break;
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("arsImportCookie");

            foreach (DomainImportCookie domainCookie in this)
                domainCookie.WriteXml(writer);

            writer.WriteEndElement();
        }
    }
}
