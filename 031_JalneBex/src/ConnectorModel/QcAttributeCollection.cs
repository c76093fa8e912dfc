using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace JalneBex.ConnectorModel
{
    /// <summary>
    /// Represents a collection of connector namespace attributes.
    /// </summary>
    [Serializable]
    public class QcAttributeCollection : ICollection<QcAttribute>, IXmlSerializable
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Names are keys compared with OrdinalIgnoreCase, so "Host" and "HOST" are the same entry
        /// and adding one replaces the other.
        /// </summary>
        readonly IDictionary<string, QcAttribute> attrs = 
            new Dictionary<string, QcAttribute>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Adds an attribute to this collection, replacing any attribute with the same name.
        /// </summary>
        public void Add(QcAttribute attribute)
        {
            if (attribute == null) throw new ArgumentNullException("attribute");

            // Uses the indexer rather than Dictionary.Add, so a duplicate name replaces the old
            // entry instead of throwing.
            attrs[attribute.Name] = attribute;
        }

        /// <summary>
        /// Adds a collection of attributes to this collection.
        /// </summary>
        public void AddRange(IEnumerable<QcAttribute> attributes)
        {
            // Applies the same rules one by one: later duplicates win, and a null element throws
            // partway through, leaving the earlier ones already added.
            foreach (var attribute in attributes) {
                Add(attribute);
            }
        }

        /// <summary>
        /// Adds a string attribute to this collection with a given name and value.
        /// </summary>
        public void Add(string name, string value)
        {
            Add(QcAttribute.Create(name, value));
        }

        /// <summary>
        /// Adds a Boolean attribute to this collection with a given name and value.
        /// </summary>
        public void Add(string name, bool value)
        {
            Add(QcAttribute.Create(name, value));
        }

        /// <summary>
        /// Adds an integer attribute to this collection with a given name and value.
        /// </summary>
        public void Add(string name, int value)
        {
            Add(QcAttribute.Create(name, value));
        }

        /// <summary>
        /// Adds a byte attribute to this collection with a given name and value.
        /// </summary>
        public void Add(string name, byte[] value)
        {
            Add(QcAttribute.Create(name, value));    
        }

        /// <summary>
        /// Adds a GUID attribute to this collection with a given name and value.
        /// </summary>
        public void Add(string name, Guid value)
        {
            Add(QcAttribute.Create(name, value));    
        }
        
        /// <summary>
        /// Clears this collection of all of its members.
        /// </summary>
        
        public void Clear()
        {
            attrs.Clear();    
        }

        /// <summary>
        /// Checks whether this collection contains an attribute with the given name.
        /// </summary>

        public bool Contains(string name)
        {
            return attrs.ContainsKey(name);
        }

        bool ICollection<QcAttribute>.Contains(QcAttribute item)
        {
            if (item == null) return false;
            // Membership means the very same instance stored under that name; an equal attribute
            // that is a different object is not counted.
            var match = this[item.Name];
            return match == null ? false : object.ReferenceEquals(match, item);
        }

        /// <summary>
        /// Copies the content of this collection to the given target collection.
        /// </summary>

        public void CopyTo(QcAttributeCollection collection) /* not CopyTo(T[], int) for CLS compliance */
        {
            // Goes through the target's Add, so names already in the target are replaced.
            foreach (QcAttribute attr in attrs.Values)
                collection.Add(attr);
        }

        /// <summary>
        /// Copies the content of this collection to the given array.
        /// </summary>
        
        public void CopyTo(QcAttribute[] array, int arrayIndex)
        {
            attrs.Values.CopyTo(array, arrayIndex); 
        }

        /// <summary>
        /// Gets the number of elements contained in the <see cref="QcAttributeCollection"/>.
        /// </summary>
        
        public int Count
        {
            get { return attrs.Count; }
        }

        /// <summary>
        /// Returns an <see cref="IEnumerator"/> of all attributes in this collection.
        /// </summary>

        public IEnumerator<QcAttribute> GetEnumerator()
        {
            // Enumeration follows the dictionary's own order, which is not sorted by name.
            return attrs.Values.GetEnumerator();
        }

        /// <summary>
        /// Returns an <see cref="IEnumerator"/> of all attributes in this collection.
        /// </summary>
        
        System. Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Gets a value indicating whether the collection is read-only.
        /// </summary>
        
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Gets an attribute in this collection by name (case-insensitive).
        /// </summary>
                
        public QcAttribute this[string name]
        {
            get
            {
                QcAttribute attr;
                // A missing name gives null rather than an exception; the Get*Value helpers below
                // turn that null into a default.
                attrs.TryGetValue(name, out attr);
                return attr;
            }
        }

        /// <summary>
        /// Gets the string value for a named attribute in this collection.
        /// </summary>
                        
        public string GetStringValue(string name)
        {
            QcAttribute attr = this[name];
            return attr == null ? string.Empty : attr.StringValue;
        }

        /// <summary>
        /// Gets the Boolean value for a named attribute in this collection.
        /// </summary>

        public bool GetBooleanValue(string name)
        {
            QcAttribute attr = this[name];
            return attr != null && attr.BooleanValue;
        }

        /// <summary>
        /// Gets the integer value for a named attribute in this collection.
        /// </summary>

        public int GetIntegerValue(string name)
        {
            QcAttribute attr = this[name];
            return attr == null ? default(int) : attr.IntegerValue;
        }

        /// <summary>
        /// Gets the GUID value for a named attribute in this collection.
        /// </summary>

        public Guid? GetGuidValue(string name)
        {
            QcAttribute attr = this[name];
            // Returns null only when the attribute is missing; if it exists but does not hold 16
            // bytes, the result is Guid.Empty.
            return null == attr ? null : new Guid?(attr.GuidValue); 
        }

        /// <summary>
        /// Attempts to remove a named element from this collection.
        /// </summary>

        public bool Remove(string name)
        {
            return attrs.Remove(name);
        }

        /// <summary>
        /// Gets the names of the attributes in this collection:
        /// </summary>

        public string[] GetNames()
        {
            var names = new string[attrs.Count];
            attrs.Keys.CopyTo(names, 0);
            return names;
        }

        /// <summary>
        /// <strong>Not supported.</strong>
        /// Method intentionally left empty.
        /// </summary>
        /// <remarks>
        /// Operation not supported. <see cref="GetSchema"/> should return <c>null</c>.
        /// If an XML schema is required, apply the <c>XmlSchemaProvider</c> attribute to
        /// the <see cref="ReadXml"/> method.
        /// </remarks>

        public virtual XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// <para>
        /// Reads the content of the serialized object from its
        /// <see cref="XmlReader"/> representation.
        /// </para>
        /// </summary>

        public virtual void ReadXml(XmlReader reader)
        {
            // Reads until the end tag of qcAttributeCollection and ignores elements it does not
            // know. Entries read in are added to whatever the collection already holds, and a
            // later duplicate name wins.
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "qcAttributeCollection" && reader.IsEmptyElement)
                return;
            while (reader.Read()) {
                switch (reader.NodeType) {
                    case XmlNodeType.Element:
                    {
                        string localName = reader.Name;
                        switch (localName) {
                            case "qcAttribute": {
                                QcAttribute attr = ReadQcAttribute(reader);
                                Add(attr);
                                break;
                            }
                            case "qcAttributeCollection":
                                if (reader.IsEmptyElement)
                                    return;
                                break;
                        }

                        break;
                    }
                    case XmlNodeType.EndElement:
                    {
                        // Ending here leaves the reader on the collection's closing tag, so the
                        // caller can carry on from that point.
                        if (reader.Name == "qcAttributeCollection")
                            return;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// <para>
        /// Converts this object to its <see cref="XmlWriter"/> representation.
        /// </para>
        /// </summary>

        public void WriteXml(XmlWriter writer)
        {
            WriteXml(writer, false);
        }

        /// <summary>
        /// <para>
        /// Converts this object to its <see cref="XmlWriter"/> representation.
        /// </para>
        /// </summary>
        ///
        /// <param name="in4xFormat">
        /// Requests an output that is compatible with QuickConnect
        /// 4.x specifically.
        /// </param>

        protected virtual void WriteXml(XmlWriter writer, bool in4xFormat)
        {
            writer.WriteStartElement("qcAttributeCollection");

            // For the compatibility mode, sort attributes
            // by name. This is because the Group Wise Connector,
            // 3.X and before, requires a config with attributes
            // sorted by name.

            var attrs = (in4xFormat) ? new SortedDictionary<string, QcAttribute>(this.attrs) : this.attrs;

            foreach (QcAttribute attr in attrs.Values) {
                WriteQcAttribute(writer, attr, in4xFormat);
            }

            writer.WriteEndElement();
        }

        void WriteQcAttribute(XmlWriter writer, QcAttribute attr, bool in4xFormat)
        {
            writer.WriteStartElement("qcAttribute");
            writer.WriteAttributeString("name", attr.Name);

            // The type and operation attributes are left out when they hold the defaults (String,
            // Replace). ReadQcAttribute falls back to those same defaults, so both sides must
            // agree on them.
            if (in4xFormat || attr.Type != QcAttributeType.String) {
                writer.WriteAttributeString("type", 
                    Enum.GetName(typeof(QcAttributeType), attr.Type));
            }

            if (in4xFormat || attr.Operation != QcAttributeOperation.Replace) {
                writer.WriteAttributeString("operation",
                    Enum.GetName(typeof(QcAttributeOperation), attr.Operation));
            }

            writer.WriteStartElement("values");
            
            for (int i = 0; i < attr.Count; i++) {
                writer.WriteStartElement("value");

                object value = attr[i];
                // A null value still writes an empty value element, which reads back as an empty
                // string.
                if (value != null) {
                    string stringValue;
                    switch (attr.Type) {
                        case QcAttributeType.Binary:
                            var bytes = (byte[]) value;
                            // Writes bytes as uppercase hex pairs joined by dashes, for example
                            // {0x0A, 0xFF} as "0A-FF"; GetBytes reverses this.
                            stringValue = BitConverter.ToString(bytes);
                            break;
                        case QcAttributeType.String:
                            stringValue = value.ToString();
                            // Strings that XML could not carry exactly (characters XML does not
                            // allow, all-whitespace text, or text containing '\r') also get an
                            // encodedValue attribute in Base64. On read that attribute takes
                            // priority over the element text.
                            if (!ConvertUtils.IsValidXmlString(stringValue)
                                || ConvertUtils.IsWhiteSpaceXmlString(stringValue)
                                || stringValue.Contains("\r"))
                            {
                                string encodedValue = ConvertUtils.Base64EncodeString(stringValue);
                                // This attribute has to be written before WriteString; once
                                // element content has been written, XmlWriter no longer accepts
                                // attributes for that element.
                                writer.WriteAttributeString("encodedValue", encodedValue);
                                stringValue = ConvertUtils.CorrectXmlStringToMakeValid(stringValue);
                            }
                            break;
                        case QcAttributeType.DateTime:
                            // The round-trip form keeps fractions of a second and the kind, and
                            // reads back under any culture.
                            stringValue = ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
                            break;
                        default: // integer, large integer, bool
                            stringValue = value.ToString();
                            break;
                    }

                    writer.WriteString(stringValue);
                }
                
                writer.WriteEndElement();
            }

            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        QcAttribute ReadQcAttribute(XmlReader reader)
        {
            if (!reader.MoveToAttribute("name"))
            {
                // An element with no name cannot be stored, because names are the keys of the
                // collection.
                throw new InvalidOperationException("Attribute name is absent!");
            }

            string name = reader.ReadContentAsString();

            var attrType = QcAttributeType.String;

            string attrTypeStr;

            if (reader.MoveToAttribute("type"))
            {
                attrTypeStr = reader.ReadContentAsString();
                // Enum.Parse is case-sensitive here and throws on a type name it does not know.
                attrType = (QcAttributeType) Enum.Parse(typeof(QcAttributeType), attrTypeStr);
            }

            var operation = QcAttributeOperation.Replace;

            if (reader.MoveToAttribute("operation"))
            {
                string operationStr = reader.ReadContentAsString();
                operation = (QcAttributeOperation) Enum.Parse(typeof(QcAttributeOperation), operationStr);
            }

            var values = new List<string>();

            bool done = false;
            // Collects the value elements until the end tag of this qcAttribute; elements with
            // other names are passed over.
            while (!done && reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            string localName = reader.Name;
                            switch (localName)
                            {
                                case "value":
                                    string propValue = null;

                                    if (attrType == QcAttributeType.String)
                                    {
                                        if (reader.MoveToAttribute("encodedValue"))
                                        {
                                            string encodedValue = reader.ReadContentAsString();
                                            propValue = ConvertUtils.Base64DecodeString(encodedValue);
                                            // Moves back to the element so that ReadString reads
                                            // the right node. When encodedValue is present, the
                                            // fallback text is never read.
                                            reader.MoveToElement();
                                        }
                                    }

                                    if (propValue == null)
                                    {
                                        // ReadString returns an empty string for an empty element,
                                        // so propValue is never null after this.
                                        propValue = reader.ReadString();
                                    }

                                    values.Add(propValue);
                                    break;
                            }
                            break;
                        }
                    case XmlNodeType.EndElement:
                        {
                            if (reader.Name == "qcAttribute")
                                done = true;
                            break;
                        }
                }
            }

            // Each string is parsed by type; any value that does not parse throws, and the whole
            // attribute is rejected.
            switch (attrType)
            {
                case QcAttributeType.Binary:
                    IList<byte[]> byteVals = values.ConvertAll(GetBytes);
                    return QcAttribute.Create(name, byteVals, operation);
                case QcAttributeType.Boolean:
                    IList<bool> boolVals = values.ConvertAll(stringValue => bool.Parse(stringValue));
                    return QcAttribute.Create(name, boolVals, operation);
                case QcAttributeType.DateTime:
                    IList<DateTime> dateVals = values.ConvertAll(stringValue => DateTime.Parse(stringValue, CultureInfo.CurrentCulture, DateTimeStyles.RoundtripKind));
                    return QcAttribute.Create(name, dateVals, operation);
                case QcAttributeType.Integer:
                    IList<int> intVals = values.ConvertAll(stringValue => int.Parse(stringValue));
                    return QcAttribute.Create(name, intVals, operation);
                case QcAttributeType.LargeInteger:
                    IList<Int64> longVals = values.ConvertAll(stringValue => Int64.Parse(stringValue));
                    return QcAttribute.Create(name, longVals, operation);
                case QcAttributeType.String:
                    return QcAttribute.Create(name, values, operation);
                case QcAttributeType.ObjectReference:
                    return QcAttribute.CreateReference(name, values, operation);
                default:
                    // An Unspecified or unknown type discards any values that were read.
                    return QcAttribute.Create(name);
            }
        }

        bool ICollection<QcAttribute>.Remove(QcAttribute item)
        {
            // Removes only when the given instance is the one stored under its name, so an equal
            // but different attribute is left in place.
            if (!((ICollection<QcAttribute>)this).Contains(item))
                return false;
            else
                return Remove(item.Name);
        }

        private static byte[] GetBytes(string stringValue)
        {
            // Assumes the dash-separated hex pairs that WriteQcAttribute produces. An empty string
            // splits into one empty piece, and byte.Parse then throws.
            string[] byteStrings = stringValue.Split(new[] {'-'});
            var bytes = new byte[byteStrings.Length];
            for (int i = 0; i < byteStrings.Length; i++)
            {
                bytes[i] = byte.Parse(byteStrings[i], NumberStyles.AllowHexSpecifier);
            }
            return bytes;
        }
    }
}
