/*
 * Holds a list of strings and serializes it as a values element that contains one value element
 * per string. A string that XML cannot carry exactly is also stored Base64-encoded in an
 * attribute. ReadXml prefers that attribute over the element text, so such values come back
 * unchanged.
 */
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.MappingStorage
{
    public class QcMergedAttributeValues : IXmlSerializable
    {
        #region Constants

        private const string valuesTag = "values";
        private const string valueTag = "value";
        private const string encodedValueAttributeName = "encodedValue";

        #endregion

        #region Members

        /// <summary>
        /// This is the live list returned by Values, so callers can add or remove entries directly.
        /// </summary>
        private readonly List<string> values;

        #endregion

        #region Constructors

        public QcMergedAttributeValues()
        {
            values = new List<string>();
        }

        public QcMergedAttributeValues(IEnumerable<string> values)
        {
            // Copies the given sequence, so later changes to that sequence do not affect this
            // instance.
            this.values = new List<string>(values);
        }

        #endregion

        #region Public properties

        public IList<string> Values
        {
            get { return values; }
        }

        #endregion

        #region IXmlSerializable Members

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            // Returning null is the usual answer for IXmlSerializable, and no schema is used here.
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Reads node by node until the reader has no more nodes. Only element nodes are
            // examined, and only value elements add an entry.
            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element)
                    continue;

                switch (reader.Name)
                {
                    case valuesTag :
                        // skip
                        break;
                    case valueTag :
                        string result = null;
                        // check, if raw value is attributed as encoded
                        if (reader.MoveToAttribute(encodedValueAttributeName))
                        {
                            string encodedValue = reader.ReadContentAsString();
                            result = StringUtility.Base64DecodeString(encodedValue);
                            // Moves back from the attribute to the element so that ReadString can
                            // read the element's text.
                            reader.MoveToElement();
                        }
                        if (result == null)
                            result = reader.ReadString();
                        values.Add(result);
                        break;
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(valuesTag);
            foreach (var value in values)
            {
                writer.WriteStartElement(valueTag);
                // A null entry is written as an empty value element with no attribute.
                if (value != null)
                {
                    string validatedValue = value;
                    // XML could alter or reject strings with characters invalid in XML,
                    // whitespace-only strings and strings containing carriage returns. For these,
                    // the exact value goes into the Base64 attribute and the element text is
                    // replaced by a corrected form.
                    if (!XmlTools.IsValidXmlString(validatedValue) || XmlTools.IsWhiteSpaceXmlString(validatedValue) || validatedValue.Contains("\r"))
                    {
                        string encodedValue = StringUtility.Base64EncodeString(validatedValue);
                        writer.WriteAttributeString(encodedValueAttributeName, encodedValue);
                        validatedValue = XmlTools.CorrectXmlStringToMakeValid(validatedValue);
                    }
                    writer.WriteString(validatedValue);
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        #endregion
    }
}
