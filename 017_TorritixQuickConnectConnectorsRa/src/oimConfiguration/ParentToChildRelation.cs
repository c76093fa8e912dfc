/*
 * Defines the XML shape of a custom namespace: a name and a table given as attributes, plus an
 * optional ParentToChildRelation element that wraps a ChildRelations array of ChildRelation items.
 */
using System;
using System.Xml.Serialization;

namespace Torritix.QuickConnect.Connectors.RalveLia.oimConfiguration
{
    [Serializable]
    public class CustomNamespace
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("table")]
        public string Table { get; set; }

        [XmlElement("ParentToChildRelation")]
        public ParentToChildRelation ParentToChild { get; set; }
    }

    [Serializable]
    public class ParentToChildRelation
    {
        [XmlArray("ChildRelations")]
        [XmlArrayItem("ChildRelation")]
        public ChildRelation[] ChildRelations { get; set; }
    }
}
