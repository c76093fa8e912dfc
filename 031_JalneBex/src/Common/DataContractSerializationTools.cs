/*
 * Converts objects to and from XML strings with DataContractSerializer and deep-copies them by a
 * serialize/deserialize round trip. One serializer per type is cached in a dictionary. Readers
 * look it up without a lock because writers replace the whole dictionary through CopyOnWrite
 * rather than mutating it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace JalneBex.Common
{
    public static class DataContractSerializationTools
    {
        /// <summary>
        /// Replaced, never mutated, by PrepareSerializer; readers may hold an older instance
        /// safely.
        /// </summary>
        private static Dictionary<Type, DataContractSerializer> serializers;
        private static XmlWriterSettings writerSettings;
        private static readonly object serializersLock = new object();

        static DataContractSerializationTools()
        {
            serializers = new Dictionary<Type, DataContractSerializer>();
            writerSettings = new XmlWriterSettings();
            // Output starts directly with the root element, without an XML declaration.
            writerSettings.OmitXmlDeclaration = true;
        }

        public static string Serialize<T>(T t)
        {
            if (t == null)
                return null;

            // Uses the runtime type, so a derived object passed as a base T is written with its
            // own contract.
            DataContractSerializer serializer = PrepareSerializer(t.GetType());
            using (StringWriter stringWriter = new StringWriter())
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, writerSettings))
                {
                    serializer.WriteObject(xmlWriter, t);
                }
                return stringWriter.ToString();
            }
        }

        public static T Deserialize<T>(string str)
        {
            DataContractSerializer serializer = PrepareSerializer(typeof(T));
            using (StringReader stringReader = new StringReader(str))
            {
                using (XmlReader xmlReader = XmlReader.Create(stringReader))
                {
                    return (T)serializer.ReadObject(xmlReader);
                }
            }
        }

        public static T Copy<T>(T t)
        {
            // The serializer is picked by runtime type so the read side matches the contract
            // Serialize wrote.
            DataContractSerializer serializer = PrepareSerializer(t == null ? typeof(T) : t.GetType());
            using (StringReader stringReader = new StringReader(Serialize<T>(t)))
            {
                using (XmlReader xmlReader = XmlReader.Create(stringReader))
                {
                    return (T)serializer.ReadObject(xmlReader);
                }
            }
        }

        private static DataContractSerializer PrepareSerializer(Type t)
        {
            // Two threads can both miss here; each then stores its own serializer, and the later
            // one overwrites the earlier.
            if (!serializers.ContainsKey(t))
            {
                lock (serializersLock)
                {
                    CopyOnWrite.SetValue(ref serializers, t, new DataContractSerializer(t));
                }
            }
            return serializers[t];
        }
    }
}
