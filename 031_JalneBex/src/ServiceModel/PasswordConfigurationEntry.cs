/*
 * Holds, per object type, the names of a password attribute and an old-password attribute as three
 * strings, serialized as XML through IXmlSerializable. WriteXml emits a PasswordConfigurationEntry
 * element with three children. ReadXml finds the next such element and copies each recognized
 * child. Values can only be set through ReadXml, and missing children leave empty strings.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace JalneBex.ServiceModel
{
    [Serializable]
    public class PasswordConfigurationEntry : IXmlSerializable
    {
        private string objectType = string.Empty;
        private string pwdAttr = string.Empty;
        private string oldPwdAttr = string.Empty;

        public string ObjectType
        {
            get { return objectType; }
        }

        public string PwdAttr
        {
            get { return pwdAttr; }
        }

        public string OldPwdAttr
        {
            get { return oldPwdAttr; }
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Unlike AccountControlConfigurationEntry, this loop ends on the entry's own end tag
            // rather than by depth. If no entry follows, the fields stay unchanged.
            if (reader.ReadToFollowing("PasswordConfigurationEntry"))
            {
                // Stops at the entry's end tag, then consumes the end tag of the enclosing
                // element, if any.
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "PasswordConfigurationEntry")
                    {
                        reader.Read();
                        // MoveToContent first skips whitespace and comments. If an element comes
                        // next instead of an end tag, the reader is left on that element.
                        if (reader.MoveToContent() == XmlNodeType.EndElement) reader.ReadEndElement();
                        break;
                    }
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        // Names are compared in full, so testing OldPwdAttr before PwdAttr does
                        // not change which child matches. A repeated child overwrites the earlier
                        // value.
                        if (reader.Name == "ObjectType")
                            objectType = reader.ReadString();
                        else if (reader.Name == "OldPwdAttr")
                            oldPwdAttr = reader.ReadString();
                        else if (reader.Name == "PwdAttr")
                            pwdAttr = reader.ReadString();
                    }
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("PasswordConfigurationEntry");
            writer.WriteElementString("ObjectType", objectType);
            writer.WriteElementString("PwdAttr", pwdAttr);
            writer.WriteElementString("OldPwdAttr", oldPwdAttr);
            writer.WriteEndElement();
        }
    }
}
