/*
 * Records how far an import has got in one domain, as an update sequence number per LDAP server,
 * and remembers the most recently set server cookie. Cookies are stored by server name ignoring
 * case, so adding a cookie for a known server replaces its entry. WriteXml and ReadXml round-trip
 * the domain DN, every server cookie and the last-set cookie through a domainImportCookie element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;

namespace Torritix.QuickConnect.Connectors.AdConnectorBase
{
    /// <summary>
    /// An immutable pair of an LDAP server name and its sequence number; both values are fixed by
    /// the constructor.
    /// </summary>
    internal class DcCookie
    {
        public string LdapServer { get; private set; }
        public long Usn { get; private set; }

        public DcCookie(string ldapServer, long usn)
        {
            LdapServer = ldapServer;
            Usn = usn;
        }
    }

    internal class DomainImportCookie : IXmlSerializable
    {
        string domainDn;
        Dictionary<string, DcCookie> cookies = new Dictionary<string,DcCookie>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Updated by the array constructor and both AddDcCookie overloads, cleared by
        /// ClearCookies, and read back from its own XML element rather than from the dictionary.
        /// </summary>
        DcCookie lastSetCookie;

        public DomainImportCookie() { }

        public DomainImportCookie(string domainDn)
        {
            this.domainDn = domainDn;
        }

        /// <summary>
        /// When the array holds duplicate server names the later entry wins, and lastSetCookie ends
        /// as the final element, so an empty array leaves it null.
        /// </summary>
        public DomainImportCookie(string domainDn, DcCookie[] cookies)
        {
            this.domainDn = domainDn;

            foreach (var cookie in cookies)
            {
                this.cookies[cookie.LdapServer] = cookie;
                lastSetCookie = cookie;
            }
        }

        public void AddDcCookie(string ldapServer, long usn)
        {
            var cookie = new DcCookie(ldapServer, usn);

            cookies[ldapServer] = cookie;
            lastSetCookie = cookie;
        }

        public void AddDcCookie(DcCookie cookie)
        {
            cookies[cookie.LdapServer] = cookie;
            lastSetCookie = cookie;
        }

        public void ClearCookies()
        {
            cookies.Clear();

            lastSetCookie = null;
        }

        /// <summary>
        /// Returns null when no cookie is stored for the server; the lookup ignores case, so "DC1"
        /// finds a cookie added as "dc1".
        /// </summary>
        public DcCookie GetDcCookie(string ldapServer)
        {
            DcCookie result = null;

            cookies.TryGetValue(ldapServer, out result);

            return result;
        }

        public string DomainDn
        {
            get { return domainDn; }
        }

        /// <summary>
        /// Returns a new array on each call, so changing it does not change the stored cookies; the
        /// order follows dictionary enumeration, which is not defined.
        /// </summary>
        public DcCookie[] DcCookies
        {
            get { return cookies.Values.ToArray(); }
        }

        public DcCookie LastSetCookie
        {
            get { return lastSetCookie; }
        }

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null; // just to satisfy the interface
        }

        /// <summary>
        /// Loops until Read returns false and handles every element by name wherever it sits,
        /// adding to the current state instead of clearing it first.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "domainImportCookie":
                                if (reader.MoveToAttribute("domainDn"))
                                    domainDn = reader.ReadContentAsString();
                                break;

                            case "lastSetCookie":
                                var lsCookie = ReadDcCookieFromAttributes(reader);
                                // A lastSetCookie element with no server name yields null and
                                // leaves the previous value in place.
                                if (lsCookie != null)
                                    lastSetCookie = lsCookie;
                                break;

                            case "cookie":                                
                                var cookie = ReadDcCookieFromAttributes(reader);
                                if (cookie != null)
                                    cookies[cookie.LdapServer] = cookie;
                                break;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// The last-set cookie is written as a separate element after all server cookies, so
        /// ReadXml restores it directly and does not infer it from order.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("domainImportCookie");

            writer.WriteAttributeString("domainDn", domainDn);            

            foreach (var cookie in cookies.Values)
            {
                writer.WriteStartElement("cookie");
                WriteDcCookieToAttributes(writer, cookie);
                writer.WriteEndElement();
            }

            if (lastSetCookie != null)
            {
                writer.WriteStartElement("lastSetCookie");
                WriteDcCookieToAttributes(writer, lastSetCookie);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// For ldapServer="dc1" usn="42" this returns DcCookie("dc1", 42); a missing usn gives 0, a
        /// missing or empty ldapServer gives null, and a non-numeric usn makes ReadContentAsLong
        /// throw.
        /// </summary>
        DcCookie ReadDcCookieFromAttributes(XmlReader reader)
        {
            string ldapServer = null;

            if (reader.MoveToAttribute("ldapServer"))
                ldapServer = reader.ReadContentAsString();

            long usn = 0;

            if (reader.MoveToAttribute("usn"))
                usn = reader.ReadContentAsLong();

            if (!String.IsNullOrEmpty(ldapServer))
                return new DcCookie(ldapServer, usn);
            else
                return null;
        }

        void WriteDcCookieToAttributes(XmlWriter writer, DcCookie cookie)
        {
            writer.WriteAttributeString("ldapServer", cookie.LdapServer);
            writer.WriteAttributeString("usn", cookie.Usn.ToString());
        }
        #endregion
    }
}
