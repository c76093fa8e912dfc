using System.Xml;
using System.Xml.Serialization;

namespace Torritix.QuickConnect.Connectors.AdsiConnector
{
    /// <summary>
    /// Stores the cookie with the update sequence number of a server. The
    ///  number is used to only query items that are changed since
    ///  last sync. Cookie can be stored between runs.
    /// </summary>
    internal class LdapImportCookie: IXmlSerializable
    {
        #region Fields

        /// <summary>
        /// Both fields stay null and 0 until ReadXml or the two-argument constructor sets them.
        /// </summary>
        string server;
        /// <summary>
        /// Only changes with a higher update sequence number than this are wanted on the next run.
        /// </summary>
        long usn;

        #endregion Fields

        #region Constructors

        public LdapImportCookie()
        { /* do nothing */ }

        public LdapImportCookie(string server, long usn)
        {
            this.server = server;
            this.usn = usn;
        }

        #endregion Constructors

        #region Exported properties

        /// <summary>
        /// Gets the server for this cookie.
        /// </summary>
        /// <value>The server.</value>
        public string Server
        {
            get { return this.server; }
        }

        /// <summary>
        /// Gets the update sequence number for this cookie.
        /// </summary>
        /// <value>The update sequence number.</value>
        public long Usn
        {
            get { return this.usn; }
        }

        #endregion Exported properties

        #region IXmlSerializable Members

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Scans the whole stream; if ldapImportCookie appears more than once, the last values win.
        /// Missing attributes keep the earlier values.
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
                            case "ldapImportCookie":
                                if (reader.MoveToAttribute("server"))
                                    this.server = reader.ReadContentAsString();

                                if (reader.MoveToAttribute("usn"))
                                    this.usn = reader.ReadContentAsLong();
                                break;
                        }
                        break;
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("ldapImportCookie");
            // Attribute names must match those ReadXml looks for, or a saved cookie reads back as
            // server null and usn 0.
            writer.WriteAttributeString("server", this.Server);
            // Written with the current culture's ToString; ReadContentAsLong expects plain digits,
            // as in "12345".
            writer.WriteAttributeString("usn", this.Usn.ToString());
            writer.WriteEndElement();
        }
		#endregion IXmlSerializable Members
    }
}
