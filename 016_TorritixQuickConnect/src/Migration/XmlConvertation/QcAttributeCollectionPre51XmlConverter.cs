/*
 * Reads the older XML form of attribute lists into a QcAttributeCollection or a
 * QcAttributeModificationCollection. Both Convert overloads read forward, pass over container
 * elements, and hand each qcAttribute element to ReadQcAttribute. That method collects the name,
 * type, operation and raw string values, then parses the values by type. Only the modification
 * overload keeps the operation.
 */
using System;
using System.Xml;
using Torritix.QuickConnect.UnifiedConnectorModel;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.QuickConnect.Migration.XmlConvertation
{
    /// <summary>
    /// Do not modify. You will break the migration process if do so just before a new upgrade draft.
    /// 'QcAttributeCollection' converter to handle old schema version.
    /// </summary>
    internal static class QcAttributeCollectionPre51XmlConverter
    {
        const string attributesTag = "qcAttributeCollection";
        const string attrTag = "qcAttribute";

        public static void Convert(XmlReader reader, QcAttributeCollection coll)
        {
            // Runs until Read returns false, so it consumes everything the reader supplies, not
            // just one collection element.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case attributesTag:
                        // Nothing is done for either container, so qcAttribute elements inside
                        // them land in the same collection.
                        case "qcObjectIdentifier":
                            break;
                        case attrTag:
                            string attrName;
                            QcAttributeType qcAttributeType;
                            QcAttributeOperation operation;
                            ICollection values;
                            ReadQcAttribute(reader, out attrName, out qcAttributeType, out operation, out values);
                            // The parsed operation is not used by this overload.
                            coll.Add(new QcAttribute(attrName, qcAttributeType, values));
                            break;
                    }
                }
            }
        }

        public static void Convert(XmlReader reader, QcAttributeModificationCollection coll)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // This local shadows the attrTag constant, which is why the case below names
                    // the constant with its class.
                    string attrTag = reader.Name;
                    switch (attrTag)
                    {
                        // qcObjectIdentifier is not listed here, but names without a case fall
                        // through without effect, just as in the other overload.
                        case attributesTag:
                            break;
                        case QcAttributeCollectionPre51XmlConverter.attrTag:
                            string attrName;
                            QcAttributeType qcAttributeType;
                            QcAttributeOperation operation;
                            ICollection values;
                            ReadQcAttribute(reader, out attrName, out qcAttributeType, out operation, out values);
                            coll.Add(new QcAttributeModification(attrName, qcAttributeType, values, operation));
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Expects the reader on a qcAttribute start element; a missing name attribute throws,
        /// while a missing type defaults to String and a missing operation to Add.
        /// </summary>
        private static void ReadQcAttribute(XmlReader reader, out string attrName, out QcAttributeType qcAttributeType, out QcAttributeOperation operation, out ICollection values)
        {
            if (!reader.MoveToAttribute("name")) throw new InvalidOperationException("Attribute name is absent!");
            attrName = reader.ReadContentAsString();

            qcAttributeType = QcAttributeType.String;
            if (reader.MoveToAttribute("type"))
            {
                string type = reader.ReadContentAsString();
                // Both legacy names map to String. Any other text must be a QcAttributeType name
                // or number: Enum.Parse is case-sensitive and throws for an unknown name.
                if (type.Equals("ObjectReference") || type.Equals("UnicodeString")) //The old xsd type from qcv4.1, and the old name of String
                {
                    qcAttributeType = QcAttributeType.String;
                }
                else
                {
                    qcAttributeType = (QcAttributeType)Enum.Parse(typeof(QcAttributeType), type);
                }
            }

            operation = QcAttributeOperation.Add;
            if (reader.MoveToAttribute("operation"))
            {
                string operationStr = reader.ReadContentAsString();
                operation = (QcAttributeOperation)Enum.Parse(typeof(QcAttributeOperation), operationStr);
            }

            List<String> strValues = new List<string>();
            // Moves back from the attribute to the element, so IsEmptyElement applies to
            // qcAttribute itself. A self-closing element yields no values.
            reader.MoveToElement();
            bool attributeFinished = reader.IsEmptyElement;
            while (!attributeFinished)
            {
                // The loop ends at the end of input or at the closing qcAttribute tag. Child
                // elements other than value are ignored.
                attributeFinished = !reader.Read();

                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "value":
                                string valueStr = null;
                                // encodedValue is honoured only for String attributes, and its
                                // Base64 content replaces the element text. Without it, the
                                // element's text is read.
                                if (qcAttributeType == QcAttributeType.String &&
                                    reader.MoveToAttribute("encodedValue"))
                                {
                                    string encodedValueStr = reader.ReadContentAsString();
                                    valueStr = ConvertUtils.Base64DecodeString(encodedValueStr);
                                    reader.MoveToElement();
                                }
                                if (valueStr == null)
                                {
                                    valueStr = reader.ReadString();
                                }
                                strValues.Add(valueStr);
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == attrTag)
                        {
                            attributeFinished = true;
                        }
                        break;
                }
            }

            switch (qcAttributeType)
            {
                case QcAttributeType.Binary:
                    // Binary values are dash-separated hex, so "0A-FF" becomes the bytes 10 and
                    // 255.
                    values = strValues.Select(s => GetBytes(s)).ToArray();
                    break;
                case QcAttributeType.Boolean:
                    values = strValues.Select(bool.Parse).ToArray();
                    break;
                case QcAttributeType.DateTime:
                    // DateTime.Parse uses the current culture, so the same text can parse
                    // differently on another machine.
                    values = strValues.Select(DateTime.Parse).ToArray();
                    break;
                case QcAttributeType.Integer:
                    values = strValues.Select(int.Parse).ToArray();
                    break;
                case QcAttributeType.LargeInteger:
                    values = strValues.Select(long.Parse).ToArray();
                    break;
                default:
                    // String and any type without a case keep the raw List<string>.
                    values = strValues;
                    break;
            }

        }

        private static byte[] GetBytes(string stringValue)
        {
            // Each dash-separated piece must be hex. An empty string gives one empty piece, and
            // byte.Parse throws FormatException for it.
            string[] strings = stringValue.Split('-');
            byte[] bytes = new byte[strings.Length];

            for (int i = 0; i < strings.Length; i++)
            {
                bytes[i] = byte.Parse(strings[i], System.Globalization.NumberStyles.AllowHexSpecifier);
            }
            return bytes;
        }
    }
}
