using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Defines a connection parameter that should be provided by the user when creating a connection.
    /// </summary>
    [Serializable]
    public class ConnectionParameterDefinition : IXmlSerializable
    {
        /// <summary>
        /// Parameter definition name.
        /// </summary>
        String name = String.Empty;

        /// <summary>
        /// Parameter definition description.
        /// </summary>
        String description = String.Empty;

        /// <summary>
        /// Default value of the parameter.
        /// </summary>
        String defaultValue = String.Empty;

        /// <summary>
        /// Indicates if the parameter's value should be encrypted for security.
        /// </summary>
        Boolean isEncrypted = false;

        /// <summary>
        /// Indicates if the parameter is required.
        /// </summary>
        Boolean required = false;

        /// <summary>
        /// Effectively Used for Validation of Connector parameters, this value can be NULL on input.
        /// </summary>
        public String Name
        {
            // All values are exposed read-only and are populated only by ReadXml.
            get
            {
                return name;
            }
        }

        /// <summary>
        /// Description of the value for Data Entry, can be NULL on input.
        /// </summary>
        public String Description
        {
            get
            {
                return description;
            }
        }

        /// <summary>
        /// The Connection Data Entry DefaultValue text.
        /// </summary>
        public String DefaultValue
        {
            get
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// When true specifies that value should be Encrypted.
        /// </summary>
        public Boolean IsEncrypted
        {
            get
            {
                return isEncrypted;
            }
        }

        /// <summary>
        /// When truw Defines the Connection Data as Required.
        /// </summary>
        public Boolean Required
        {
            get
            {
                return required;
            }
        }

        /// <summary>
        /// Overriden by .NET XMLSerialization framework.
        /// </summary>
        /// <returns>Currently Returns NULL.</returns>
        public System.Xml.Schema.XmlSchema GetSchema()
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
            int startDepth = reader.Depth;
            if (reader.ReadToFollowing("ConnectionParameterDefinition"))
            {
                // This loop reads up to the end element at the starting depth, so a later
                // ConnectionParameterDefinition element in the same stream is left for the
                // caller.
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == startDepth)
                    {
                        reader.Read();
                        break;
                    }
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "Name")
                        {
                            //found it, now pop off the contents into the appropriate
                            //local variable
                            this.name = reader.ReadString();
                        }
                        else if (reader.Name == "Description")
                        {
                            this.description = reader.ReadString();
                        }
                        else if (reader.Name == "DefaultValue")
                        {
                            this.defaultValue = reader.ReadString();
                        }
                        else if (reader.Name == "IsEncrypted")
                        {
                            // Boolean.Parse accepts only "True" or "False" in any casing, with
                            // surrounding whitespace allowed; an empty or other value throws
                            // FormatException and aborts deserialization.
                            this.isEncrypted = Boolean.Parse(reader.ReadString());
                        }
                        else if (reader.Name == "Required")
                        {
                            // Same parsing rule as IsEncrypted; WriteXml writes "True" or "False"
                            // from Boolean.ToString, which Parse reads back.
                            this.required = Boolean.Parse(reader.ReadString());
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
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("ConnectionParameterDefinition");
            writer.WriteElementString("Name", name);
            writer.WriteElementString("Description", description);
            writer.WriteElementString("DefaultValue", defaultValue);
            // Boolean.ToString yields "True" or "False", the form Boolean.Parse expects in
            // ReadXml.
            writer.WriteElementString("IsEncrypted", isEncrypted.ToString());
            writer.WriteElementString("Required", required.ToString());
            writer.WriteEndElement();
        }
    }
}
