using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// This class allows for configuring of Account Control settings on password operations.
    /// Items in this class can be set by Connectors that support Account Control.
    /// This feature allows for individual connections to set script parameters differently.
    /// </summary>
    [Serializable]
    public class AccountControlConfigurationEntry : IXmlSerializable
    {
        //==============================================================
        #region Private Variables

        /// <summary>
        /// Typed Data used in workflow scripts.
        /// </summary>
        private string objectType = string.Empty;

        /// <summary>
        /// Typed Data used in workflow scripts.
        /// </summary>
        private string changePasswordAtNextLogon = string.Empty;

        /// <summary>
        /// Typed Data used in workflow scripts.
        /// </summary>
        private string cannotChangePassword = string.Empty;

        /// <summary>
        /// Typed Data used in workflow scripts.
        /// </summary>
        private string passwordNeverExpires = string.Empty;

        /// <summary>
        /// Typed Data used in workflow scripts.
        /// </summary>
        private string accountIsDisabled = string.Empty;

        #endregion Private Variables
        //==============================================================
        #region Public Properties

        /// <summary>
        /// Used To Determine what Type password configuration should be used
        /// Typicaly intended to access to multiple forest where schema conflicts exist.
        /// </summary>
        public string ObjectType
        {
            // These properties are read-only; the values can only be set through ReadXml.
            get
            {
                return objectType;
            }
        }

        /// <summary>
        /// Typically used for Change Password at next login
        /// </summary>
        public string ChangePasswordAtNextLogon
        {
            get
            {
                return changePasswordAtNextLogon;
            }
        }

        /// <summary>
        /// Typically used for account control on a Change Password
        /// </summary>
        public string CannotChangePassword
        {
            get
            {
                return cannotChangePassword;
            }
        }

        /// <summary>
        /// Typically used for  Password Never Expires
        /// </summary>
        public string PasswordNeverExpires
        {
            get
            {
                return passwordNeverExpires;
            }
        }

        /// <summary>
        /// Typically used for Account is Disabled
        /// </summary>
        public string AccountIsDisabled
        {
            get
            {
                return accountIsDisabled;
            }
        }

        #endregion Public Properties
        //==============================================================
        // .NET Simple Serialization of AccountControlConfigurationEntry
        #region .NET Simple Serialization of AccountControlConfigurationEntry

        /// <summary>
        /// Overriden by .NET XMLSerialization framework.
        /// </summary>
        /// <returns>Currently Returns NULL.</returns>
        public XmlSchema GetSchema()
        {
            //this method is called the XML Serialization framework in .NET
            return (null);
        }

        /// <summary>
        /// Overriden by .NET XMLSerialization framework.
        /// </summary>
        /// <remarks>
        /// This method is called by the .NET XML Serialization framework.
        /// </remarks>
        public void ReadXml(XmlReader reader)
        {
            // Arguments
            if (reader.ReadToFollowing("AccountControlConfigurationEntry"))
            {
                // The loop stops at the closing tag of this entry and then moves past the closing
                // tag of the enclosing element, so later content is left for the caller.
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "AccountControlConfigurationEntry")
                    {
                        reader.Read();
                        if (reader.MoveToContent() == XmlNodeType.EndElement)
                        {
                            reader.ReadEndElement();
                        }
                        break;
                    }
                    // Only element nodes are matched; text, whitespace and end tags are skipped by
                    // the next Read call.
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        // Unknown element names are ignored, and a missing element leaves its
                        // field at the empty string it was initialized with.
                        if (reader.Name == "ObjectType")
                        {
                            //found it, now pop off the contents into the appropriate
                            //local variable
                            objectType = reader.ReadString();
                        }
                        else if (reader.Name == "ChangePasswordAtNextLogon")
                        {
                            // ReadString returns an empty string for an empty element, so an empty
                            // tag resets the value rather than leaving it unchanged.
                            changePasswordAtNextLogon = reader.ReadString();
                        }
                        else if (reader.Name == "CannotChangePassword")
                        {
                            cannotChangePassword = reader.ReadString();
                        }
                        else if (reader.Name == "PasswordNeverExpires")
                        {
                            passwordNeverExpires = reader.ReadString();
                        }
                        else if (reader.Name == "AccountIsDisabled")
                        {
                            accountIsDisabled = reader.ReadString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Overriden by .NET XML Serialization Framework.
        /// </summary>
        /// <remarks>
        /// This method is called by the .NET XML Serialization framework.
        /// </remarks>
        public void WriteXml(XmlWriter writer)
        {
            // Element names written here must match the names ReadXml looks for, or a round trip
            // silently drops that value.
            writer.WriteStartElement("AccountControlConfigurationEntry");
            writer.WriteElementString("ObjectType", objectType);
            writer.WriteElementString("ChangePasswordAtNextLogon", changePasswordAtNextLogon);
            writer.WriteElementString("CannotChangePassword", cannotChangePassword);
            writer.WriteElementString("PasswordNeverExpires", passwordNeverExpires);
            writer.WriteElementString("AccountIsDisabled", accountIsDisabled);
            writer.WriteEndElement();
        }
        #endregion .NET Simple Serialization of AccountControlConfigurationEntry
    }
}
