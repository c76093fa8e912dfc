/*
 * Converts attribute name lists, attribute collections and attribute modification collections to
 * and from XML. Each collection is written as an attributes element holding one attr element per
 * entry. Each attr element carries its settings as XML attributes, and a type, secure, encrypted
 * or operation setting is written only when it differs from the default the reader assumes. Values
 * go into a values element with one value child each, in a text form chosen by the attribute type.
 * The three public readers share ReadQcAttribute, which reads one attr element through to its end
 * tag and turns the value texts back into typed values.
 */
namespace Torritix.QuickConnect.UnifiedConnectorModel.Internal
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml;
    using global::System.Collections;

    /// <summary>
    /// Helper class for reading and writing of this model objects.
    /// </summary>
    public static class SerializationHelper
    {
        #region Constant
        /// <summary>
        /// These element and attribute names are shared by the readers and the writers below, so
        /// renaming one stops XML written under the old name from being read back.
        /// </summary>
        private const string attributesTag = "attributes";

        private const string attrTag = "attr";

        private const string valuesTag = "values";

        private const string valueTag = "value";

        /// <summary>
        /// WriteValuesXml writes this count, but no reader uses it; ReadQcAttribute collects value
        /// elements until the attr end tag instead.
        /// </summary>
        private const string countAttributeName = "count";

        private const string nameAttributeName = "name";

        /// <summary>
        /// The presence of this attribute, not its value, decides whether a modification is read
        /// back as a QcMergeAttributeModification.
        /// </summary>
        private const string srcAttrNameAttributeName = "srcAttrName";

        private const string typeAttributeName = "type";

        private const string operationAttributeName = "operation";

        /// <summary>
        /// Holds a Base64 copy of a string value whose plain text would not come back unchanged
        /// from XML; the reader prefers it over the element text.
        /// </summary>
        private const string encodedValueAttributeName = "encodedValue";

        private const string secureAttributeName = "secure";

        private const string encryptedAttributeName = "encrypted";
        #endregion

        #region Read XmlHelper
        /// <summary>
        /// Reads the QcAttributeNameCollection.
        /// </summary>
        /// <param name="collection">The collection.</param>
        /// <param name="reader">The reader.</param>
        public static void ReadXml(this QcAttributeNameCollection collection, XmlReader reader)
        {
            // Reads until the reader has no more nodes, not just to the end of the current
            // element, so every attr element after the current position is added.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case attributesTag:
                            break;
                        case attrTag:
                            // An attr element without a name is skipped silently here, while
                            // ReadQcAttribute throws for one. Names differing only in case
                            // collapse into one entry, because the collection's dictionary ignores
                            // case.
                            if (reader.MoveToAttribute(nameAttributeName))
                            {
                                collection.Add(reader.ReadContentAsString());
                            }

                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the QcAttributeCollection.
        /// </summary>
        /// <param name="collection">The collection.</param>
        /// <param name="reader">The reader.</param>
        public static void ReadXml(this QcAttributeCollection collection, XmlReader reader)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case attributesTag:
                            break;
                        case attrTag:
                            string attrName;
                            QcAttributeType qcAttributeType;
                            QcAttributeOperation qcAttributeOperation;
                            ICollection values;
                            bool secure;
                            bool encrypted;
                            string sourceAttributeName;
                            // ReadQcAttribute leaves the reader on the attr end tag, so the loop
                            // resumes with the next sibling.
                            ReadQcAttribute(
                                reader,
                                out attrName,
                                out qcAttributeType,
                                out qcAttributeOperation,
                                out values,
                                out secure,
                                out encrypted,
                                out sourceAttributeName);
                            // A plain QcAttribute takes no operation or source name, so both
                            // values that were parsed are dropped here.
                            collection.Add(new QcAttribute(attrName, qcAttributeType, values, secure, encrypted));
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the QcAttributeModificationCollection.
        /// </summary>
        /// <param name="collection">The collection.</param>
        /// <param name="reader">The reader.</param>
        public static void ReadXml(this QcAttributeModificationCollection collection, XmlReader reader)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case attributesTag:
                            break;
                        case attrTag:
                            string attrName;
                            QcAttributeType qcAttributeType;
                            QcAttributeOperation qcAttributeOperation;
                            ICollection values;
                            bool secure;
                            bool encrypted;
                            string sourceAttributeName;
                            ReadQcAttribute(
                                reader, 
                                out attrName,
                                out qcAttributeType,
                                out qcAttributeOperation,
                                out values,
                                out secure,
                                out encrypted,
                                out sourceAttributeName);

                            QcAttributeModification modification;
                            // Null only when the srcAttrName attribute was absent; an empty
                            // srcAttrName still yields a merge modification.
                            if (sourceAttributeName != null)
                            {
                                modification = new QcMergeAttributeModification(
                                    attrName, qcAttributeType, values, qcAttributeOperation, sourceAttributeName, secure, encrypted);
                            }
                            else
                            {
                                modification = new QcAttributeModification(
                                    attrName, qcAttributeType, values, qcAttributeOperation, secure, encrypted);
                            }

                            collection.Add(modification);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads one attr element. On entry the reader must be on that element; on return it is on
        /// the element's end tag, or on the element itself when it was empty.
        /// </summary>
        private static void ReadQcAttribute(
            XmlReader reader, 
            out string attrName, 
            out QcAttributeType qcAttributeType, 
            out QcAttributeOperation operation,
            out ICollection values,
            out bool secure,
            out bool encrypted,
            out string sourceAttributeName)
        {
            // Captured first, because once the reader moves to an attribute node IsEmptyElement is
            // false. Without this, an empty attr element would make the loop below read on into
            // the following siblings.
            bool isEmptyElement = reader.IsEmptyElement;

            if (!reader.MoveToAttribute(nameAttributeName))
            {
                throw new InvalidOperationException("Attribute name is absent!");
            }

            attrName = reader.ReadContentAsString();

            // String is the default because the writers omit the type attribute for String
            // attributes.
            qcAttributeType = QcAttributeType.String;
            if (reader.MoveToAttribute(typeAttributeName))
            {
                string stringValue = reader.ReadContentAsString();
                // Enum.Parse matches the names written by Enum.GetName, case-sensitively; an
                // unknown name throws ArgumentException.
                qcAttributeType = (QcAttributeType)Enum.Parse(typeof(QcAttributeType), stringValue);
            }

            // Replace is the default because the modification writer omits the operation attribute
            // for Replace.
            operation = QcAttributeOperation.Replace;
            if (reader.MoveToAttribute(operationAttributeName))
            {
                string stringValue = reader.ReadContentAsString();
                operation = (QcAttributeOperation)Enum.Parse(typeof(QcAttributeOperation), stringValue);
            }

            secure = false;
            if (reader.MoveToAttribute(secureAttributeName))
            {
                string stringValue = reader.ReadContentAsString();
                // bool.Parse accepts the "True" and "False" written by bool.ToString, in any case;
                // other text throws FormatException.
                secure = bool.Parse(stringValue);                
            }

            encrypted = false;
            if (reader.MoveToAttribute(encryptedAttributeName))
            {
                string stringValue = reader.ReadContentAsString();
                encrypted = bool.Parse(stringValue);
            }

            sourceAttributeName = null;
            if (reader.MoveToAttribute(srcAttrNameAttributeName))
            {
                sourceAttributeName = reader.ReadContentAsString();
            }

            List<string> stringValues = new List<string>();
            // An empty attr element has no children, so the loop is skipped and every value list
            // comes out empty.
            bool shouldStop = isEmptyElement;
            while (!shouldStop)
            {
                // When Read returns false, NodeType is None, the switch does nothing, and the loop
                // ends.
                shouldStop = !reader.Read();
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:                        
                        switch (reader.Name)
                        {
                            case valueTag:
                                string strValue = null;
                                // The encoded copy is honoured only for String attributes,
                                // matching the writer, which produces it only for them.
                                if (qcAttributeType == QcAttributeType.String && 
                                    reader.MoveToAttribute(encodedValueAttributeName))
                                {
                                    string encodedStringValue = reader.ReadContentAsString();
                                    strValue = StringUtility.Base64DecodeString(encodedStringValue);
                                    // Moves back from the attribute node to the value element, so
                                    // that ReadString below reads the element's text if decoding
                                    // gave null.
                                    reader.MoveToElement();
                                }

                                if (strValue == null)
                                {
                                    // ReadString joins the text, white space and CDATA up to the
                                    // next markup. An empty value element, which the writer
                                    // produces for a null value, yields an empty string.
                                    strValue = reader.ReadString();
                                }

                                stringValues.Add(strValue);
                                break;
                            default:
                                break;
                        }

                        break;

                    case XmlNodeType.EndElement:                        
                        // Only the attr end tag stops the loop; the values end tag and any unknown
                        // child elements pass through without effect.
                        if (reader.Name == attrTag)
                        {
                            shouldStop = true;
                        }

                        break;

                    default:
                        break;
                }                
            }

            // Encrypted values are always returned as byte arrays, whatever the declared type,
            // because the writer stores the encrypted bytes in place of the typed values.
            if (encrypted)
            {
                values = stringValues.Select(GetBytes).ToArray();
                return;
            }

            switch (qcAttributeType)
            {
                case QcAttributeType.Binary:
                    // Each text is in the dashed hex form written by BitConverter.ToString, which
                    // GetBytes turns back into bytes.
                    values = stringValues.Select(GetBytes).ToArray();
                    break;

                case QcAttributeType.Boolean:
                    values = stringValues.Select(bool.Parse).ToArray();
                    break;

                case QcAttributeType.DateTime:
                    // The writer uses the round-trip form, which reads back under any culture with
                    // its fractions of a second and its kind; text in the current culture's form
                    // still reads under that culture.
                    values = stringValues.Select(s => DateTime.Parse(s, CultureInfo.CurrentCulture, DateTimeStyles.RoundtripKind)).ToArray();
                    break;

                case QcAttributeType.Integer:
                    // int.Parse and long.Parse use the current culture, as does the ToString used
                    // to write these values.
                    values = stringValues.Select(int.Parse).ToArray();
                    break;

                case QcAttributeType.LargeInteger:
                    values = stringValues.Select(long.Parse).ToArray();
                    break;

                case QcAttributeType.String:
                    // The string list is used as the value collection directly; unknown types also
                    // end up as raw strings.
                    values = stringValues;
                    break;

                default:
                    values = stringValues;
                    break;                
            }
        }
        #endregion

        #region Write XmlHelper
        /// <summary>
        /// Writes the QcAttributeNameCollection.
        /// </summary>
        /// <param name="collection">The collection.</param>
        /// <param name="writer">The writer.</param>
        public static void WriteXml(this QcAttributeNameCollection collection, XmlWriter writer)
        {
            // Writes only the name attribute of each attr element, which is all the name reader
            // picks up.
            writer.WriteStartElement(attributesTag);

            foreach (string name in collection)
            {
                writer.WriteStartElement(attrTag);

                writer.WriteAttributeString(nameAttributeName, name);
                
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the QcAttributeCollection.
        /// </summary>
        /// <param name="collection">The collection.</param>
        /// <param name="writer">The writer.</param>
        public static void WriteXml(this QcAttributeCollection collection, XmlWriter writer)
        {
            writer.WriteStartElement(attributesTag);

            foreach (QcAttribute attribute in collection)
            {
                writer.WriteStartElement(attrTag);

                writer.WriteAttributeString(nameAttributeName, attribute.Name);
                // The type is omitted for String because ReadQcAttribute assumes String when it is
                // absent.
                if (attribute.Type != QcAttributeType.String)
                {
                    writer.WriteAttributeString(typeAttributeName, Enum.GetName(typeof(QcAttributeType), attribute.Type));    
                }

                // The secure and encrypted flags are written only when true, as "True"; the reader
                // defaults both to false.
                if (attribute.Secure)
                {
                    writer.WriteAttributeString(secureAttributeName, attribute.Secure.ToString());
                }

                if (attribute.Encrypted)
                {
                    writer.WriteAttributeString(encryptedAttributeName, attribute.Encrypted.ToString());
                }

                // Must come after the other WriteAttributeString calls and before WriteEndElement,
                // because it adds the count attribute to this attr element before opening any
                // child element.
                attribute.WriteValuesXml(writer);

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the QcAttributeModificationCollection.
        /// </summary>
        /// <param name="collection">The collection.</param>
        /// <param name="writer">The writer.</param>
        public static void WriteXml(this QcAttributeModificationCollection collection, XmlWriter writer)
        {
            writer.WriteStartElement(attributesTag);

            foreach (QcAttributeModification attribute in collection)
            {
                writer.WriteStartElement(attrTag);
                writer.WriteAttributeString(nameAttributeName, attribute.Name);
                if (attribute.Type != QcAttributeType.String)
                {
                    writer.WriteAttributeString(typeAttributeName, Enum.GetName(typeof(QcAttributeType), attribute.Type));
                }

                if (attribute.Secure)
                {
                    writer.WriteAttributeString(secureAttributeName, attribute.Secure.ToString());
                }

                if (attribute.Encrypted)
                {
                    writer.WriteAttributeString(encryptedAttributeName, attribute.Encrypted.ToString());
                }

                // Replace is omitted because ReadQcAttribute assumes it when the operation
                // attribute is absent.
                if (attribute.Operation != QcAttributeOperation.Replace)
                {
                    writer.WriteAttributeString(operationAttributeName, Enum.GetName(typeof(QcAttributeOperation), attribute.Operation));
                }

                // Writing srcAttrName is what makes the reader rebuild this entry as a merge
                // modification and not as a plain one.
                if (attribute is QcMergeAttributeModification)
                {
                    writer.WriteAttributeString(srcAttrNameAttributeName, (attribute as QcMergeAttributeModification).SourceAttributeName);
                }

                attribute.WriteValuesXml(writer);

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the count attribute and the values element for one attribute. It must be called
        /// while the attr start tag is still open to attributes. Nothing is written when there are
        /// no values, so the reader then returns an empty list.
        /// </summary>
        private static void WriteValuesXml(this QcAttribute attribute, XmlWriter writer)
        {
            if (attribute.Encrypted)
            {
                byte[][] encValues = attribute.EncryptedValues;
                // A null or empty encrypted array writes neither count nor values, just as an
                // empty value collection does.
                if (encValues != null && encValues.Length > 0)
                {
                    writer.WriteAttributeString(
                        countAttributeName, XmlConvert.ToString(encValues.Length));
                    writer.WriteStartElement(valuesTag);

                    for (int i = 0; i < encValues.Length; i++)
                    {
                        writer.WriteStartElement(valueTag);
                        byte[] encrValue = encValues[i];
                        // A null entry becomes an empty value element.
                        if (encrValue != null)
                        {
                            // BitConverter.ToString gives dash-separated uppercase hex pairs, for
                            // example bytes 0x0A and 0xFF become "0A-FF", and GetBytes reverses
                            // this.
                            var s = BitConverter.ToString(encrValue);
                            writer.WriteString(s);
                        }
                        
                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                }
            }
            else
            {
                QcAttributeValuesCollection values = attribute.Values;
                if (values.Count > 0)
                {
                    writer.WriteAttributeString(
                        countAttributeName, XmlConvert.ToString(values.Count));
                    writer.WriteStartElement(valuesTag);

                    for (int i = 0; i < values.Count; i++)
                    {
                        writer.WriteStartElement(valueTag);

                        object value = values[i];
                        if (value != null)
                        {
                            string stringValue;
                            switch (attribute.Type)
                            {
                                case QcAttributeType.Binary:
                                    var bytes = (byte[])value;
                                    stringValue = BitConverter.ToString(bytes);
                                    break;
                                case QcAttributeType.String:
                                    stringValue = value.ToString();
                                    // Text that is not valid XML, that consists only of white
                                    // space, or that contains a carriage return is also stored
                                    // Base64-encoded. XML parsing turns a carriage return into a
                                    // line feed, so the plain text alone would not read back
                                    // unchanged.
                                    if (!XmlTools.IsValidXmlString(stringValue) || 
                                        XmlTools.IsWhiteSpaceXmlString(stringValue) ||
                                        stringValue.Contains("\r"))
                                    {
                                        string encodedValue = StringUtility.Base64EncodeString(stringValue);
                                        // The attribute has to be written before WriteString,
                                        // because once element content starts, the element can
                                        // take no more attributes.
                                        writer.WriteAttributeString(encodedValueAttributeName, encodedValue);
                                        // The element text is replaced by a corrected form so that
                                        // the document stays well-formed; the reader uses the
                                        // encoded attribute in its place.
                                        stringValue = XmlTools.CorrectXmlStringToMakeValid(stringValue);
                                    }
                                    break;
                                case QcAttributeType.DateTime:
                                    // The round-trip "o" format under the invariant culture keeps
                                    // fractions of a second and the DateTime kind, which the
                                    // reader restores with RoundtripKind.
                                    stringValue = ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
                                    break;
                                default:
                                    // Integer, LargeInteger and Boolean are written with ToString;
                                    // booleans become "True" or "False", which bool.Parse accepts.
                                    stringValue = value.ToString();
                                    break;
                            }

                            writer.WriteString(stringValue);
                        }

                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                }
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Splits on '-' and parses each part as hex, so "0A-FF" becomes the bytes 10 and 255. A
        /// part above FF, such as "100" (256), throws OverflowException, and text that is not hex
        /// throws FormatException.
        /// </summary>
        private static byte[] GetBytes(string stringValue)
        {
            string[] hexItems = stringValue.Split('-');
            byte[] result = new byte[hexItems.Length];
            for (int i = 0; i < hexItems.Length; i++)
            {
                result[i] = Byte.Parse(hexItems[i], NumberStyles.AllowHexSpecifier);
            }

            return result;
        }
        #endregion
    }
}
