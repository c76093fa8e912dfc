using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// This class allows for configuring of password parameters to be used in a workflow.
    /// Items in this class can be set by Connectors to configure the password attributes.
    /// This feature allows for individual connections to set script parameters differently.
    /// </summary>
    [Serializable]
    public class PasswordConfigurationEntry : IXmlSerializable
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
        private string pwdAttr = string.Empty;

        /// <summary>
        /// Typed Data used in workflow scripts.
        /// </summary>
        private string oldPwdAttr = string.Empty;
        
        #endregion Private Variables
        //==============================================================
        #region Public Properties

        /// <summary>
        /// Used To Determine what Type password configuration should be used
        /// Typicaly intended to access to multiple forest where schema conflicts exist.
        /// </summary>
        public string ObjectType
        {
            // Read-only; set only by ReadXml.
            get
            {
                return objectType;
            }
        }

        /// <summary>
        /// Typically used to provide pwdAttr name to the workflow.
        /// </summary>
        public string PwdAttr
        {
            get
            {
                return pwdAttr;
            }
        }

        /// <summary>
        /// Typically used to provide oldPwdAttr name to the workflow.
        /// </summary>
        public string OldPwdAttr
        {
            get
            {
                return oldPwdAttr;
            }
        }

        #endregion Public Properties
        //==============================================================
        // .NET Simple Serialization of PasswordConfigurationEntry
        #region .NET Simple Serialization of PasswordConfigurationEntry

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
            if (reader.ReadToFollowing("PasswordConfigurationEntry"))
            {
                // The loop stops at the end tag of the entry, then consumes the end tag of the
                // enclosing element, if any.
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "PasswordConfigurationEntry")
                    {
                        reader.Read();
                        if (reader.MoveToContent() == XmlNodeType.EndElement) reader.ReadEndElement();
                        break;
                    }
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "ObjectType")
                        {
                            //found it, now pop off the contents into the appropriate
                            //local variable
                            objectType = reader.ReadString();
                        }
                        else if (reader.Name == "OldPwdAttr")
                        {
                            // Element order does not matter here, because each name is matched on
                            // its own; WriteXml writes PwdAttr before OldPwdAttr.
                            oldPwdAttr = reader.ReadString();
                        }
                        else if (reader.Name == "PwdAttr")
                        {
                            pwdAttr = reader.ReadString();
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
            // The names written here must stay in step with the names matched in ReadXml.
            writer.WriteStartElement("PasswordConfigurationEntry");
            writer.WriteElementString("ObjectType", objectType);
            writer.WriteElementString("PwdAttr", pwdAttr);
            writer.WriteElementString("OldPwdAttr", oldPwdAttr);
            writer.WriteEndElement();
        }
        #endregion .NET Simple Serialization of PasswordConfigurationEntry
    }
}
