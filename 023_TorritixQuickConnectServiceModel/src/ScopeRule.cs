using System;
using System.Xml;
using System.Xml.Serialization;

namespace Torritix.QuickConnect.ServiceModel
{
    using UnifiedConnectorModel;
    using UnifiedConnectorModel.Internal;

    #region ScopeNode
    /// <summary>
    /// Represents a scope node.
    /// </summary>
    /// <remarks>
    /// Whereas this is an identifiable configuration node, it is identified by the Id of its container.
    /// </remarks>
    public class ScopeNode : ConfigurationObject<ScopeNode>
    {
        #region Constructor

        /// <summary>
        /// Creates a new empty instance.
        /// </summary>
        /// <remarks>
        /// This one is required by the MofNodeCollection class.
        /// </remarks>
        public ScopeNode()
        { }

        /// <summary>
        /// Creates a new instance for the specified container
        /// </summary>
        /// <param name="container">Container to specify scope of search</param>
        public ScopeNode(ContainerNode container)
            : this(container, ScopeEntryType.Include)
        {
        }

        /// <summary>
        /// Creates a new instance for the specified container and scope type
        /// </summary>
        /// <param name="container">Container to specify scope of search</param>
        /// <param name="type">Scope type for the container based scope</param>
        public ScopeNode(ContainerNode container, ScopeEntryType type)
        {
            // A node built with a container always has one; only the parameterless constructor,
            // used for deserialization, leaves it null until ReadXml runs.
            if (container == null)
                throw new ArgumentNullException("container");

            this.container = container;
            this.type = type;
        }
        #endregion

        /// <summary>
        /// Gets the container.
        /// </summary>
        public ContainerNode Container { get { return container; } }

        /// <summary>
        /// Gets or sets segment type. Default is "Group" member type.
        /// </summary>
        public ScopeEntryType Type { get { return type; } set { type = value; } }

        #region Overrides of ConfigurationObject<ScopeNode>
        public override void ReadXml(System.Xml.XmlReader reader)
        {

            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element)
                    continue;

                switch (reader.Name)
                {
                    case scopeNodeTag:
                        // Enum.Parse throws on an unknown type name; when the attribute is
                        // missing, the current type is kept.
                        if (reader.MoveToAttribute(typeAttributeName))
                            type = (ScopeEntryType)Enum.Parse(typeof(ScopeEntryType), reader.ReadContentAsString());
                        // Moves back from the attribute to the element so the IsEmptyElement check
                        // applies to the scopeNode element itself.
                        reader.MoveToElement();

                        // An empty scopeNode leaves the container unchanged, and WriteXml omits
                        // the container when it is null.
                        if (!reader.IsEmptyElement &&
                            reader.Read() && reader.IsStartElement())
                            container = XmlTools.CreateFromReader<ContainerNode>(reader);
                        break;
                }
            }
        }

        public override void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement(scopeNodeTag);
            writer.WriteAttributeString(typeAttributeName, type.ToString());
            if (container != null)
                container.WriteXml(writer);

            writer.WriteEndElement();
        }
        #endregion

        #region Private fields
        private const string scopeNodeTag = "scopeNode";
        private const string typeAttributeName = "type";

        private ContainerNode container;
        private ScopeEntryType type;
        #endregion
    }
    #endregion

    #region ScopeNodeCollection
    /// <summary>
    /// Represents a collection of scope nodes.
    /// </summary>
    public class ScopeNodeCollection : ConfigurationObjectsKeyedCollection <string, ScopeNode>
    {
        /// <summary>Initializes a new instance with an empty list.</summary>
        public ScopeNodeCollection()
            : base(node => node.Container.ContainerId)
        { }

        /// <summary>See base class.</summary>
        protected override void ValidateItem(ScopeNode item)
        {
            base.ValidateItem(item);
            // This check runs after base validation; the key selector would fail on a node without
            // a container.
            if (item.Container == null)
                throw new System.ArgumentException("invalid scope node", "item.Container");
        }
    }
    #endregion
}
