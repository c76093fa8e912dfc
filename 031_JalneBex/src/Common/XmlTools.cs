/*
 * Moves IXmlSerializable objects, or any item with a write or read delegate, to and from XML.
 * Writers send the object's output through an XmlTextWriter into an in-memory string. Readers
 * create an instance with the parameterless constructor and let its ReadXml fill it from a string,
 * a file or the current element of an outer reader. Clone chains the string writer and the string
 * reader. The reader-based overloads give the callee only a subtree, then by default move the
 * outer reader past that element.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace JalneBex.Common
{
    public static class XmlTools
    {
        /// <summary>
        /// Returns null for a null object. Otherwise the string is taken only after both writers
        /// are disposed, so all buffered output has been flushed into the StringBuilder.
        /// </summary>
        public static string GetXmlRepresentation(IXmlSerializable xmlSerializableObject)
        {
			if( xmlSerializableObject == null )
			{
				return null;
			}

            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            using (var stringWriter = new StringWriter(sb))
            {
                using (XmlWriter xmlTextWriter = new XmlTextWriter( stringWriter ))
                {
                    xmlSerializableObject.WriteXml( xmlTextWriter );
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Every element is written in order through one shared writer, so the result is the
        /// fragments joined with no enclosing root. An empty sequence yields an empty string, and a
        /// null element throws NullReferenceException.
        /// </summary>
        public static string GetXmlRepresentation(IEnumerable<IXmlSerializable> xmlSerializableObjects)
        {
            if (xmlSerializableObjects == null)
            {
                return null;
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            using (var stringWriter = new StringWriter(sb))
            {
                using (XmlWriter xmlTextWriter = new XmlTextWriter(stringWriter))
                {
                    foreach (var xmlSerializableObject  in xmlSerializableObjects)
                    {
                        xmlSerializableObject.WriteXml(xmlTextWriter);
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// The null check only applies to reference or nullable types, so a value-type item always
        /// reaches writeFunc, which decides the whole shape of the output.
        /// </summary>
        public static string GetXmlRepresentation<T>(T item, Action<XmlWriter, T> writeFunc)
        {
			if( item == null )
			{
				return null;
			}

            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            using (var stringWriter = new StringWriter(sb))
            {
                using (XmlWriter xmlTextWriter = new XmlTextWriter( stringWriter ))
                {
                    writeFunc( xmlTextWriter, item );
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Whitespace-only nodes are skipped so ReadXml meets elements directly; a null string
        /// makes the StringReader constructor throw.
        /// </summary>
        public static TXmlSerializableType CreateFromXmlString<TXmlSerializableType>(string xmlRepresentation)
            where TXmlSerializableType : IXmlSerializable, new()
        {
            using (StringReader stringReader = new StringReader(xmlRepresentation))
            {
                XmlReaderSettings sett = new XmlReaderSettings
                {
                    IgnoreWhitespace = true
                };

                using (XmlReader xmlReader = XmlReader.Create(stringReader, sett))
                {
                    TXmlSerializableType xmlSerializableObject = new TXmlSerializableType();
                    xmlSerializableObject.ReadXml(xmlReader);
                    return xmlSerializableObject;
                }
            }
        }

        /// <summary>
        /// Uses default reader settings, unlike the string overload, so whitespace nodes reach
        /// ReadXml.
        /// </summary>
        public static TXmlSerializableType CreateFromFile<TXmlSerializableType>(string fileName)
            where TXmlSerializableType : IXmlSerializable, new()
        {
            using (XmlReader xmlReader = XmlReader.Create(fileName))
            {
                var xmlSerializableObject = new TXmlSerializableType();
                xmlSerializableObject.ReadXml(xmlReader);
                return xmlSerializableObject;
            }
        }

        public static TXmlSerializableType CreateFromReader<TXmlSerializableType>(XmlReader parentReader)
            where TXmlSerializableType : IXmlSerializable, new()
        {
            return CreateFromReader<TXmlSerializableType>(parentReader, true);
        }
        
        /// <summary>
        /// ReadSubtree limits ReadXml to the element the parent is on. Once the subtree reader is
        /// disposed, the parent sits on that element's end tag, and the extra Read moves past it,
        /// so a caller looping over sibling elements lands on the next one.
        /// </summary>
        public static TXmlSerializableType CreateFromReader<TXmlSerializableType>(XmlReader parentReader, bool readEndElement)
            where TXmlSerializableType : IXmlSerializable, new()
        {
            var xmlSerializableObject = new TXmlSerializableType();
            using (var xmlReader = parentReader.ReadSubtree())
            {
                xmlSerializableObject.ReadXml(xmlReader);
            }
            
            if( readEndElement )
                parentReader.Read();

            return xmlSerializableObject;
        }

        /// <summary>
        /// Only state that WriteXml emits and ReadXml restores survives into the copy; a null
        /// object gives a null string, which CreateFromXmlString then rejects.
        /// </summary>
        public static TXmlSerializableType Clone<TXmlSerializableType>(TXmlSerializableType objectToClone)
            where TXmlSerializableType : IXmlSerializable, new()
        {
            string xml = GetXmlRepresentation( objectToClone );
            var clone = CreateFromXmlString<TXmlSerializableType>( xml );
            return clone;
        }

        public static T ReadInOuterScope<T>(string xmlRepresentation, T item, Action<XmlReader, T> readFunc)
        {
            using (StringReader reader = new StringReader( xmlRepresentation ))
            {
                var sett = new XmlReaderSettings
                {
                    IgnoreWhitespace = true
                };

                using (var xmlReader = XmlReader.Create(reader, sett))
                {
                    readFunc( xmlReader, item );
                }
            }

            return item;
        }

        public static T ReadInOuterScope<T>(XmlReader parentReader, T item, Action<XmlReader, T> readFunc)
        {
            return ReadInOuterScope(parentReader, item, readFunc, true);
        }

        /// <summary>
        /// Follows the same subtree-then-step rule as CreateFromReader, but the caller supplies an
        /// existing item and the reading logic.
        /// </summary>
        public static T ReadInOuterScope<T>(XmlReader parentReader, T item, Action<XmlReader, T> readFunc, bool readEndElement)
        {
            using (XmlReader xmlReader = parentReader.ReadSubtree())
            {
                readFunc( xmlReader, item );
            }

            if( readEndElement )
                parentReader.Read();

            return item;
        }
    }
}
