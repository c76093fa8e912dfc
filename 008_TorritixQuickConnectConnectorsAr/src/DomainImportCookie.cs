namespace Torritix.QuickConnect.Connectors.ArsConnector
{
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    /// <summary>
    /// Represents a cookie for a particular domain being imported via ARS.
    /// </summary>
    internal class DomainImportCookie : IXmlSerializable
    {
        #region Private members

        private string domainDn;
        private string ldapServer;
        private long domainUsn;
        private long vaUsn;

        #endregion Private members

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DomainImportCookie"/> class.
        /// </summary>
        public DomainImportCookie()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DomainImportCookie"/> class.
        /// </summary>
        /// <param name="domainDn">The DN of the domain.</param>
        /// <param name="ldapServer">The server from which the data has been read.</param>
        /// <param name="domainUsn">The Usn for the data just read from the domain.</param>
        /// <param name="vaUsn">The Usn for the data just read from VA.</param>
        public DomainImportCookie(string domainDn, string ldapServer, long domainUsn, long vaUsn)
        {
            this.domainDn = domainDn;
            this.ldapServer = ldapServer;
            this.domainUsn = domainUsn;
            this.vaUsn = vaUsn;
        }

        #endregion

        #region DomainImportCookie Properties

        /// <summary>
        /// Gets the DN of the domain.
        /// </summary>
        public string DomainDn
        {
            get
            {
                return domainDn;
            }
        }

        /// <summary>
        /// Gets the server name which the cookie is retrieved from.
        /// </summary>
        public string LdapServer
        {
            get
            {
                return ldapServer;
            }
        }

        /// <summary>
        /// Gets the current USN of the domain.
        /// </summary>
        public long DomainUsn
        {
            get
            {
                return domainUsn;
            }
        }

        /// <summary>
        /// Gets the current USN of VA.
        /// </summary>
        public long VaUsn
        {
            get
            {
                return vaUsn;
            }
        }

        #endregion DomainImportCookie Properties

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Scans the whole rest of the reader and takes attributes from every
            // domainImportCookie element it meets; attributes that are missing keep their earlier
            // values.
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
                                if (reader.MoveToAttribute("ldapServer"))
                                    ldapServer = reader.ReadContentAsString();
                                if (reader.MoveToAttribute("domainUsn"))
                                    domainUsn = reader.ReadContentAsLong();
                                if (reader.MoveToAttribute("vaUsn"))
                                    vaUsn = reader.ReadContentAsLong();
                                break;
                        }

                        break;
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("domainImportCookie");

            writer.WriteAttributeString("domainDn", domainDn);
            writer.WriteAttributeString("ldapServer", ldapServer);
            // Written with the current culture's ToString, then read back with ReadContentAsLong.
            writer.WriteAttributeString("domainUsn", domainUsn.ToString());
            writer.WriteAttributeString("vaUsn", vaUsn.ToString());

            writer.WriteEndElement();
        }
        #endregion IXmlSerializable Members
    }
}
