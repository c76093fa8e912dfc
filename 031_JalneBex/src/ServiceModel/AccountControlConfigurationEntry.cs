/*
 * Holds one set of account-control settings for an object type as five strings, and reads and
 * writes them as XML through IXmlSerializable. WriteXml emits an AccountControlConfigurationEntry
 * element with one child per setting. ReadXml finds the next such element and copies each
 * recognized child into its field. Outside code can only read the values, so ReadXml is the only
 * way to set them. Any setting missing from the XML stays the empty string.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace JalneBex.ServiceModel
{
    [Serializable]
    public class AccountControlConfigurationEntry : IXmlSerializable
    {
        private string objectType = string.Empty;
        private string changePasswordAtNextLogon = string.Empty;
        private string cannotChangePassword = string.Empty;
        private string passwordNeverExpires = string.Empty;
        private string accountIsDisabled = string.Empty;
        public string ObjectType
        {
            get { return objectType; }
        }

        public string ChangePasswordAtNextLogon
        {
            get { return changePasswordAtNextLogon; }
        }

        public string CannotChangePassword
        {
            get { return cannotChangePassword; }
        }

        public string PasswordNeverExpires
        {
            get { return passwordNeverExpires; }
        }

        public string AccountIsDisabled
        {
            get { return accountIsDisabled; }
        }


        /// <summary>
        /// Returning null is the usual IXmlSerializable answer when no schema is supplied.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // This is the depth of the node the reader is on when ReadXml starts. The loop keeps
            // reading only while nodes are deeper than it, so it runs through the entry and stops
            // on the enclosing element's end tag.
            int outerDepth = reader.Depth;
            // If no such element follows, the reader ends at the end of input and every field
            // keeps its value.
            if (reader.ReadToFollowing("AccountControlConfigurationEntry"))
            {
                // Reads only up to the end tag of the enclosing element, leaving later content
                // for the caller.
                while (reader.Read() && reader.Depth > outerDepth)
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        // Names are matched exactly and case-sensitively, and unknown children are
                        // skipped. If a child repeats, the later value overwrites the earlier one.
                        if (reader.Name == "ObjectType")
                            objectType = reader.ReadString();
                        else if (reader.Name == "ChangePasswordAtNextLogon")
                            changePasswordAtNextLogon = reader.ReadString();
                        else if (reader.Name == "CannotChangePassword")
                            cannotChangePassword = reader.ReadString();
                        else if (reader.Name == "PasswordNeverExpires")
                            passwordNeverExpires = reader.ReadString();
                        else if (reader.Name == "AccountIsDisabled")
                            accountIsDisabled = reader.ReadString();
                    }
                }
                // Steps past the end tag the loop stopped on, so the caller resumes at the next
                // node.
                reader.Read();
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // Every child is written, even when empty. ReadXml matches children by name, so their
            // order here does not matter when reading them back.
            writer.WriteStartElement("AccountControlConfigurationEntry");
            writer.WriteElementString("ObjectType", objectType);
            writer.WriteElementString("ChangePasswordAtNextLogon", changePasswordAtNextLogon);
            writer.WriteElementString("CannotChangePassword", cannotChangePassword);
            writer.WriteElementString("PasswordNeverExpires", passwordNeverExpires);
            writer.WriteElementString("AccountIsDisabled", accountIsDisabled);
            writer.WriteEndElement();
        }
    }
}
