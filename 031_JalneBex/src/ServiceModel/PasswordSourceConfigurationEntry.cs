/*
 * Serialises one ObjectType string as an ObjectType child of a PasswordSourceConfigurationEntry
 * element. ReadXml searches forward for that element and takes the value from it.
 */
using System;
using System.Xml;
using JalneBex.Common;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace JalneBex.ServiceModel
{
    [Serializable]
    public class PasswordSourceConfigurationEntry : IXmlSerializable
    {
        /// <summary>
        /// Starts empty and changes only in ReadXml; a missing ObjectType child keeps the empty
        /// value.
        /// </summary>
        string _objectType = string.Empty;

        public string ObjectType { get { return _objectType; } }

        #region IXmlSerializable Members
        
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // The depth is captured before the forward search, so the loop keeps reading while
            // nodes lie deeper than the reader's starting node.
            int depth = reader.Depth;
            if (reader.ReadToFollowing("PasswordSourceConfigurationEntry"))
            {
                // Reads only the content nested below the starting element, then moves past its
                // end tag so that following sibling elements are left for the caller.
                while (reader.Read() && reader.Depth > depth)
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        // ReadString returns the element's text content; any other child elements
                        // are passed over.
                        if (reader.Name == "ObjectType")
                            _objectType = reader.ReadString();
                    }
                }
                // When the loop stops on an end tag, that tag is consumed so that the caller
                // continues after it.
                if (reader.NodeType == XmlNodeType.EndElement)
                    reader.Read();
            }
        }

        /// <summary>
        /// Writes its own wrapper element, the one that ReadXml searches for by name.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("PasswordSourceConfigurationEntry");
            writer.WriteElementString("ObjectType", _objectType);
            writer.WriteEndElement();
        }

        #endregion
    }
}
