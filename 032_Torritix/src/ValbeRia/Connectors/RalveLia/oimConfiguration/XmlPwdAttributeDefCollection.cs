/*
 * Converts a list of password attribute definitions to and from XML text with the standard
 * XmlSerializer. ToXmlString writes the instance as indented XML, and FromXmlString reads such
 * text back into an instance. Both methods go through one static serializer for this type.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Torritix.QuickConnect.Connectors.RalveLia.oimConfiguration
{
    /// <summary>
    /// The root element is named PasswordAttrDefCollection, and the array below nests
    /// PasswordAttributeDefinition items inside a PasswordAttributeDefinitions element, so stored
    /// XML must use these names to read back.
    /// </summary>
    [XmlRoot("PasswordAttrDefCollection")]
    public class XmlPwdAttributeDefCollection
    {
        /// <summary>
        /// Building an XmlSerializer is costly, so one instance is created per type and shared by
        /// both directions.
        /// </summary>
        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(XmlPwdAttributeDefCollection));

        [XmlArray("PasswordAttributeDefinitions")]
        [XmlArrayItem("PasswordAttributeDefinition")]
        public PwdAttrDef[] PwdAttrDefs { get; set; }


        /// <summary>
        /// Returns this object as pretty-printed XML.
        /// </summary>
        /// <returns></returns>
        public string ToXmlString()
        {
            var output = new StringBuilder();
            var settings = new XmlWriterSettings { Indent = true };
            // The writer targets a StringBuilder, so the XML declaration it emits states UTF-16
            // encoding.
            using (var writer = XmlWriter.Create(output, settings))
            {
                _serializer.Serialize(writer, this);
                writer.Flush();
            }
            return output.ToString();
        }

        /// <summary>
        /// Tries to create an XmlPwdAttributeDefCollection from the given XML string.
        /// </summary>
        /// <param name="xml"></param>
        /// <returns>A XmlPwdAttributeDefCollection Object may be null</returns>
        public static XmlPwdAttributeDefCollection FromXmlString(string xml)
        {
            // Null or empty input gives null and not an exception, so callers must handle a null
            // result.
            if (string.IsNullOrEmpty(xml))
            {
                return null;
            }
            using (var sr = new StringReader(xml))
            {
                // Malformed XML or an unexpected root element makes Deserialize throw an
                // InvalidOperationException, which is not caught here.
                return _serializer.Deserialize(sr) as XmlPwdAttributeDefCollection;
            }
        }
    }
}
