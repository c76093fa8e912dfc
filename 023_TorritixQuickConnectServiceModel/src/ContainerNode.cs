/*
 * Holds one container identifier and round-trips it through XML as a container element with an id
 * attribute. The id starts as an empty string and changes only through the constructor or ReadXml,
 * since the property has no setter.
 */
using System;
using System.Xml;
using Converter=System.Converter<Torritix.QuickConnect.ServiceModel.ContainerNode,string>;

namespace Torritix.QuickConnect.ServiceModel
{
    public class ContainerNode : ConfigurationObject<ContainerNode>
    {
        const string containerTag = "container";
        const string idAttributeName = "id";

        string containerId = string.Empty;

        public ContainerNode()
        {}

        public ContainerNode(string containerId)
        {
            this.containerId = containerId;
        }

        public string ContainerId
        {
            get { return containerId; }
        }

        public override void ReadXml(XmlReader reader)
        {
            // Reads to the end of the reader instead of stopping at a closing tag. When several
            // container elements follow, the last one carrying an id attribute wins, and one
            // without the attribute keeps the current id.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case containerTag:
                            if (reader.MoveToAttribute(idAttributeName))
                            {
                                containerId = reader.ReadContentAsString();
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(containerTag);
            writer.WriteAttributeString(idAttributeName, containerId);
            writer.WriteEndElement();
        }
    }
}
