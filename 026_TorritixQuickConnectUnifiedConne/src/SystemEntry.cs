namespace Torritix.QuickConnect.UnifiedConnectorModel
{
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    using Internal;

    /// <summary>
    /// The class for serialization of connector to DirXML input format.
    /// </summary>
    public class SystemEntry : IXmlSerializable
    {
        #region Fields

        string name;

        string objectType;

        string path;

        string parentPath;

        readonly QcAttributeCollection attributes = new QcAttributeCollection();
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="SystemEntry"/> class.
        /// </summary>
        public SystemEntry()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the name of the system entry.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        /// <summary>
        /// Gets or sets the type of the object.
        /// </summary>
        /// <value>The type of the object.</value>
        public string ObjectType
        {
            get { return this.objectType; }
            set { this.objectType = value; }
        }

        /// <summary>
        /// Gets or sets the path of the system entry.
        /// </summary>
        /// <value>The path.</value>
        public string Path
        {
            get { return this.path; }
            set { this.path = value; }
        }

        /// <summary>
        /// Gets or sets the parent path of the system entry.
        /// </summary>
        /// <value>The parent path.</value>
        public string ParentPath
        {
            get { return this.parentPath; }
            set { this.parentPath = value; }
        }

        /// <summary>
        /// Gets the attributes.
        /// </summary>
        /// <value>The attributes.</value>
        public QcAttributeCollection Attributes
        {
            get { return this.attributes; }
        }
        #endregion

        #region IXmlSerializable methods
        /// <summary>
        /// This method is reserved and should not be used.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Xml.Schema.XmlSchema"/> that describes the XML representation of the object
        /// that is produced by the 
        /// <see cref="M:System.Xml.Serialization.IXmlSerializable.WriteXml(System.Xml.XmlWriter)"/> 
        /// method and consumed by the
        /// <see cref="M:System.Xml.Serialization.IXmlSerializable.ReadXml(System.Xml.XmlReader)"/> method.
        ///   </returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the specified reader.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public void ReadXml(XmlReader reader)
        {
            // Reads to the end of the current element, or of the reader when it is not on an element.
            // The systemEntry attributes are taken from whichever element is seen.
            XmlReader outer = reader;
            bool scoped = outer.NodeType == XmlNodeType.Element;
            if (scoped)
            {
                reader = outer.ReadSubtree();
            }

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case "systemEntry":
                            // The attribute names here must match the casing used in WriteXml
                            // exactly, because lookups are case-sensitive.
                            if (reader.MoveToAttribute("ObjectType"))
                            {
                                this.objectType = reader.ReadContentAsString();
                            }

                            if (reader.MoveToAttribute("Path"))
                            {
                                this.Path = reader.ReadContentAsString();
                            }

                            if (reader.MoveToAttribute("ParentPath"))
                            {
                                this.parentPath = reader.ReadContentAsString();
                            }

                            if (reader.MoveToAttribute("Name"))
                            {
                                this.name = reader.ReadContentAsString();
                            }

                            break;
                        case "attributes":
                            // The helper's behaviour is not shown here. The lambda runs the
                            // collection reader, which reads to the end of whatever reader it
                            // receives.
                            XmlTools.ReadInOuterScope(
                                reader,
                                this.attributes,
                                (r, attrs) => attrs.ReadXml(r),
                                false);
                            break;
                    }
                }
            }

            if (scoped)
            {
                reader.Close();
                outer.Read();
            }
        }

        /// <summary>
        /// Writes the XML of the system entry.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("systemEntry");

            // ObjectType is always written, even when it is null. The other properties are skipped
            // when null.
            writer.WriteAttributeString("ObjectType", this.ObjectType);
            if (this.Name != null)
            {
                writer.WriteAttributeString("Name", this.Name);
            }

            if (this.Path != null)
            {
                writer.WriteAttributeString("Path", this.Path);
            }

            if (this.ParentPath != null)
            {
                writer.WriteAttributeString("ParentPath", this.ParentPath);
            }

            // An empty collection writes no attributes element. On read, the collection is then
            // simply left empty.
            if (this.Attributes.Count > 0)
            {
                this.Attributes.WriteXml(writer);
            }

            writer.WriteEndElement();
        }
        #endregion
    }
}
