using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;


namespace JalneBex.ServiceModel
{
    /// <summary>
    /// Represents a parameter exposed by a custom connector.
    /// </summary>
    [Serializable()]
    public class CustomConnectorParameter : IXmlSerializable
    {
        #region Properties

        #region Name

        /// <summary>
        /// Fields start as empty strings so the properties never return null for a parameter that
        /// was never read, and WriteElementString always gets text.
        /// </summary>
        private string name = string.Empty;

        /// <summary>
        /// Gets the parameter name.
        /// </summary>
        /// <value>
        /// The parameter name.
        /// </value>
        public string Name
        {
            get
            {
                // Properties are read-only, so values are set only through ReadXml.
                return name;
            }
        }

        #endregion Name

        #region Description

        private string description = string.Empty;

        /// <summary>
        /// Gets the parameter description.
        /// </summary>
        /// <value>
        /// The parameter description.
        /// </value>
        public string Description
        {
            get
            {
                return description;
            }
        }

        #endregion Description

        #region Default Value

        private string defaultValue = string.Empty;

        /// <summary>
        /// Gets the parameter default value.
        /// </summary>
        /// <value>
        /// The parameter default value.
        /// </value>
        public string DefaultValue
        {
            get
            {
                return defaultValue;
            }
        }

        #endregion Default Value

        #region Is Encrypted

        private bool isEncrypted = false;

        /// <summary>
        /// Gets the value specifying whether clients should encrypt the parameter value.
        /// </summary>
        /// <value>
        /// The value specifying whether clients should encrypt the parameter value.
        /// </value>
        public bool IsEncrypted
        {
            get
            {
                return isEncrypted;
            }
        }

        #endregion Is Encrypted

        #region Required

        private bool required = false;

        /// <summary>
        /// Gets the value specifying whether the parameter is required.
        /// </summary>
        /// <value>
        /// The value specifying whether the parameter is required.
        /// </value>
        public bool Required
        {
            get
            {
                return required;
            }
        }

        #endregion Required

        #endregion Properties

        #region IXmlSerializable Members

        /// <summary>
        /// Returns the XML schema.
        /// </summary>
        /// <returns>
        /// The XML schema.
        /// </returns>
        public XmlSchema GetSchema()
        {
            // Returning null is the usual IXmlSerializable answer; the element layout is fixed by
            // WriteXml and ReadXml instead of a schema.
            return null;
        }

        /// <summary>
        /// Reads the XML representation.
        /// </summary>
        /// <param name="reader">
        /// The XML reader.
        /// </param>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            int startDepth = reader.Depth;
            // Read to the XML element containing the custom parameter
            if (reader.ReadToFollowing("CustomParameter"))
            {
                int depth = reader.Depth;
                // Reads only the nodes inside CustomParameter; the loop ends when the reader
                // leaves that element or Read returns false.
                while (reader.Read() && reader.Depth > depth)
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        // Names are matched case-sensitively and unknown elements are ignored; an
                        // absent element keeps the field's initializer value, so a missing
                        // IsEncrypted or Required stays false.
                        if (reader.Name == "Name")
                            this.name = reader.ReadString();
                        else if (reader.Name == "Description")
                            this.description = reader.ReadString();
                        else if (reader.Name == "DefaultValue")
                            this.defaultValue = reader.ReadString();
                        else if (reader.Name == "IsEncrypted")
                            this.isEncrypted = Boolean.Parse(reader.ReadString());
                        else if (reader.Name == "Required")
                            this.required = Boolean.Parse(reader.ReadString());
                    }
                }
                // Move past the end of the element the reader started on.
                while (reader.Depth > startDepth && reader.Read())
                {
                }
                if (reader.NodeType == XmlNodeType.EndElement)
                    reader.Read();
            }
        }

        /// <summary>
        /// Writes the XML representation.
        /// </summary>
        /// <param name="writer">
        /// The XML writer.
        /// </param>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            // WriteXml emits a CustomParameter element of its own, and ReadXml looks for that
            // element by name, so renaming it on one side stops the other from finding the values.
            writer.WriteStartElement("CustomParameter");
                writer.WriteElementString("Name", this.name);
                writer.WriteElementString("Description", this.description);
                writer.WriteElementString("DefaultValue", this.defaultValue);
                // Boolean.ToString writes "True" or "False", which Boolean.Parse in ReadXml
                // accepts, so the two flags round-trip; any other text there makes Parse throw
                // FormatException.
                writer.WriteElementString("IsEncrypted", this.isEncrypted.ToString());
                writer.WriteElementString("Required", this.required.ToString());
            writer.WriteEndElement();
        }

        #endregion IXmlSerializable Members
    }
}
