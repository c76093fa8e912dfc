// ReSharper disable once CheckNamespace

using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Names the assembly and type that implement a connector's settings UI. Both default to an
    /// empty string and are set only by ReadXml.
    /// </summary>
    public class ConnectorUIConfiguration : IXmlSerializable
    {
        public ConnectorUIConfiguration()
        {
        }


        public string ImplementationDll
        {
            get { return implementationDll; }
        }

        public string ImplementationType
        {
            get { return implementationType; }
        }

        #region IXmlSerializable members

        public XmlSchema GetSchema()
        {
            return null;
        }


        /// <summary>
        /// Reads the current element and takes any ImplementationDll or ImplementationType
        /// element nested within it. A repeated element overwrites the earlier value.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader.MoveToContent() == XmlNodeType.Element && reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }

            int depth = reader.Depth;
            while (reader.Read() && reader.Depth > depth)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "ImplementationDll")
                    {
                        implementationDll = reader.ReadString();
                    }
                    else if (reader.Name == "ImplementationType")
                    {
                        implementationType = reader.ReadString();
                    }
                }
            }

            if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)
            {
                reader.Read();
            }
        }


        /// <summary>
        /// Writes bare child elements without a wrapper element. The serializer supplies the wrapper
        /// that ReadXml reads, so the round trip still works.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("ImplementationDll", implementationDll);
            writer.WriteElementString("ImplementationType", implementationType);
        }

        #endregion

        #region Data Members

        private string implementationDll = String.Empty;
        private string implementationType = String.Empty;

        #endregion
    }
}
