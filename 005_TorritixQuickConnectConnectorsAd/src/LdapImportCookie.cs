/*
 * Groups per-domain import cookies into one collection keyed by each cookie's domain DN, ignoring
 * case. Add throws ArgumentException when a second cookie has the same DN. XML output wraps each
 * domain's own domainImportCookie element in one ldapImportCookie element, and ReadXml builds the
 * collection from those child elements.
 */
using System;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Schema;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.Connectors.AdConnectorBase
{
    internal class LdapImportCookie : KeyedCollection<string, DomainImportCookie>, IXmlSerializable
    {
        public LdapImportCookie()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        /// <summary>
        /// The key comes from the item itself, so Add, Contains and the indexer all use DomainDn.
        /// </summary>
        protected override string GetKeyForItem(DomainImportCookie item)
        {
            return item.DomainDn;
        }

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null; // just to satisfy the interface
        }

        public void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "ldapImportCookie":
                                // ReadToDescendant moves to the first domainImportCookie child,
                                // and the loop keeps building and adding cookies while the reader
                                // is on a start element of that name.
                                if (reader.ReadToDescendant("domainImportCookie"))
                                {
                                    while (reader.IsStartElement("domainImportCookie"))
                                    {
                                        var domainCookie = XmlTools.CreateFromReader<DomainImportCookie>(reader);
                                        Add(domainCookie);
                                    }
                                }
                                break;
                        }
                        break;
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("ldapImportCookie");

            foreach (var domainCookie in this)
            {
                // Each domain cookie writes its own element, so the output nests as
                // ldapImportCookie, then domainImportCookie, then cookie and lastSetCookie.
                domainCookie.WriteXml(writer);
            }

            writer.WriteEndElement();
        }

        #endregion
    }
}
