using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Torritix.QuickConnect.UnifiedConnectorModel.Internal
{
    public static class XmlTools
    {
        /// <summary>
        /// A null object returns null rather than an empty string.
        /// </summary>
        public static string GetXmlRepresentation(this IXmlSerializable xmlSerializableObject)
        {
            if (xmlSerializableObject == null) return null;

            StringBuilder resultBuilder = new StringBuilder();
            using (StringWriter stringWriter = new StringWriter(resultBuilder))
            {
                // XmlTextWriter writes no XML declaration unless asked, so only the object's own
                // elements appear.
                using (XmlWriter xmlWriter = new XmlTextWriter(stringWriter))
                {
                    xmlSerializableObject.WriteXml(xmlWriter);
                }
            }

            return resultBuilder.ToString();
        }

        public static string GetXmlRepresentation(this IEnumerable<IXmlSerializable> xmlSerializableObjects)
        {
            if (xmlSerializableObjects == null) return null;

            StringBuilder resultBuilder = new StringBuilder();
            using (StringWriter stringWriter = new StringWriter(resultBuilder))
            {
                using (XmlWriter xmlWriter = new XmlTextWriter(stringWriter))
                {
                    // Writes all objects to one writer, so the result has several top-level
                    // elements and is a fragment, not a document.
                    foreach (IXmlSerializable serializable in xmlSerializableObjects)
                    {
                        serializable.WriteXml(xmlWriter);
                    }
                }
            }

            return resultBuilder.ToString();
        }

        public static string GetXmlRepresentation<T>(this T item, Action<XmlWriter, T> writeFunc)
        {
            if (item == null) return null;

            StringBuilder resultBuilder = new StringBuilder();
            using (StringWriter stringWriter = new StringWriter(resultBuilder))
            {
                using (XmlWriter xmlWriter = new XmlTextWriter(stringWriter))
                {
                    writeFunc(xmlWriter, item);
                }
            }

            return resultBuilder.ToString();
        }

        public static TXmlSerializableType CreateFromXmlString<TXmlSerializableType>(string xmlRepresentation)
            where TXmlSerializableType : IXmlSerializable, new()
        {
            using (StringReader stringReader = new StringReader(xmlRepresentation))
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                // Whitespace is ignored so indented XML reads the same as compact XML.
                settings.IgnoreWhitespace = true;
                using (XmlReader xmlReader = XmlReader.Create(stringReader, settings))
                {
                    var result = new TXmlSerializableType();
                    result.ReadXml(xmlReader);
                    return result;
                }
            }
        }

        public static TXmlSerializableType CreateFromFile<TXmlSerializableType>(string fileName)
            where TXmlSerializableType : IXmlSerializable, new()
        {
            // Uses default reader settings, so whitespace nodes are not skipped here as they are
            // in CreateFromXmlString.
            using (XmlReader xmlReader = XmlReader.Create(fileName))
            {
                var result = new TXmlSerializableType();
                result.ReadXml(xmlReader);
                return result;
            }
        }

        public static TXmlSerializableType CreateFromReader<TXmlSerializableType>(XmlReader parentReader)
            where TXmlSerializableType : IXmlSerializable, new()
        {
            return parentReader.CreateFromReader<TXmlSerializableType>(true);
        }

        /// <summary>
        /// ReadSubtree keeps ReadXml inside the current element; disposing the subtree reader
        /// leaves the parent on the end tag of that element.
        /// </summary>
        public static TXmlSerializableType CreateFromReader<TXmlSerializableType>(this XmlReader parentReader, bool readEndElement)
            where TXmlSerializableType : IXmlSerializable, new()
        {
            var result = new TXmlSerializableType();
            using (XmlReader reader = parentReader.ReadSubtree())
            {
                result.ReadXml(reader);
            }

            // Moves past that end tag so the parent is on the next sibling; pass false when the
            // caller consumes it itself.
            if (readEndElement) parentReader.Read();

            return result;
        }

        /// <summary>
        /// Deep copy by writing to XML and reading back, so only state that WriteXml and ReadXml
        /// handle is copied.
        /// </summary>
        public static TXmlSerializableType Clone<TXmlSerializableType>(TXmlSerializableType objectToClone)
            where TXmlSerializableType : IXmlSerializable, new()
        {
            string xmlRepresentation = objectToClone.GetXmlRepresentation();
            TXmlSerializableType result = CreateFromXmlString<TXmlSerializableType>(xmlRepresentation);
            return result;
        }


        /// <summary>
        /// Reads an item from XML outside of the scope. Indentation doesn't disturb deserialization.
        /// </summary>
        public static T ReadInOuterScope<T>(string xmlRepresentation, T item, Action<XmlReader, T> readFunc)
        {
            using (StringReader stringReader = new StringReader(xmlRepresentation))
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.IgnoreWhitespace = true;
                using (XmlReader xmlReader = XmlReader.Create(stringReader, settings))
                {
                    readFunc(xmlReader, item);
                }
            }

            // The same item instance is filled in and returned.
            return item;
        }

        /// <summary>
        /// Reads an item that readFunc builds from the XML itself.
        /// </summary>
        public static T ReadInOuterScope<T>(string xmlRepresentation, Func<XmlReader, T> readFunc)
        {
            T item = default(T);
            ReadInOuterScope(xmlRepresentation, readFunc, (r, f) => item = f(r));
            return item;
        }

        /// <summary>
        /// Reads an item from XML within an outer scope. See helper method CreateFromReader.
        /// Indentation doesn't disturb deserialization.
        /// </summary>
        public static T ReadInOuterScope<T>(XmlReader parentReader, T item, Action<XmlReader, T> readFunc)
        {
            return parentReader.ReadInOuterScope(item, readFunc, true);
        }

        /// <summary>
        /// Reads an item from XML within an outer scope. See helper method CreateFromReader.
        /// Indentation doesn't disturb deserialization.
        /// </summary>
        public static T ReadInOuterScope<T>(this XmlReader parentReader, T item, Action<XmlReader, T> readFunc, bool readEndElement)
        {
            using (XmlReader reader = parentReader.ReadSubtree())
            {
                readFunc(reader, item);
            }

            // As with CreateFromReader, this moves past the element's end tag.
            if (readEndElement) parentReader.Read();

            return item;
        }

        /// <summary>
        /// XML 1.0 allowed ranges; lone surrogates and 0xFFFE/0xFFFF fall outside them.
        /// </summary>
        private static bool IsValidXmlChar(char ch)
        {
            return (ch >= 0x20 && ch <= 0xD7FF)
                || ch == '\t' || ch == '\n' || ch == '\r'
                || (ch >= 0xE000 && ch <= 0xFFFD);
        }

        /// <summary>
        /// An empty string returns true; a null string throws.
        /// </summary>
        public static bool IsValidXmlString(string s)
        {
            for (int i = 0; i < s.Length; i++)
            {
                char ch = s[i];
                if (IsValidXmlChar(ch))
                    continue;

                // A char outside those ranges is accepted only as the high half of a surrogate pair.
                i++;
                if (i >= s.Length || !char.IsSurrogatePair(ch, s[i]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Same character rules as IsValidXmlString, but drops the invalid units instead of failing.
        /// </summary>
        public static string CorrectXmlStringToMakeValid(string s)
        {
            StringBuilder result = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char ch = s[i];
                if (IsValidXmlChar(ch))
                {
                    result.Append(ch);
                }
                else if (i + 1 < s.Length && char.IsSurrogatePair(ch, s[i + 1]))
                {
                    result.Append(ch);
                    result.Append(s[i + 1]);
                    i++;
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Null and empty return false, so only a non-empty string made entirely of whitespace
        /// returns true.
        /// </summary>
        public static bool IsWhiteSpaceXmlString(string s)
        {
            if (s == null || s.Length == 0) return false;

            foreach (char ch in s)
            {
                if (!char.IsWhiteSpace(ch)) return false;
            }
            return true;
        }
    }
}
