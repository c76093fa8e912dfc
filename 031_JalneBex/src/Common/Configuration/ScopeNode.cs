/*
 * Represents one scope entry: a container node and whether it is included or excluded, with XML
 * reading and writing. The type is written as an attribute, and the container as the element's
 * single child when it is present.
 */
namespace JalneBex.Common.Configuration {
	using System;
	using System.Xml;
	using NLog;
	using JalneBex.ConnectorModel;
	public class ScopeNode : ConfigurationObject<ScopeNode> {
		private static readonly Logger log = LogManager.GetCurrentClassLogger();

		#region Xml elements
		private const string scopeNodeTag = "scopeNode";
		private const string typeAttributeName = "type"; 
		#endregion

		private ContainerNode container = null;

		#region constructors

		public ScopeNode() { }

		public ScopeNode(ContainerNode container) : this(container, ScopeEntryType.Include) { }

		/// <summary>
		/// A null container is refused here. Only the parameterless constructor used for XML
		/// reading leaves it null.
		/// </summary>
		public ScopeNode(ContainerNode container, ScopeEntryType type) {
			if (container == null) {
				throw new ArgumentNullException("container");
			}
			this.container = container;
			this.type = type;
		} 
		#endregion

		/// <summary>
		/// Field initializers run before any constructor body, so the parameterless constructor
		/// also yields Include.
		/// </summary>
		private ScopeEntryType type = ScopeEntryType.Include;

		#region public properties

		public ContainerNode Container {
			get { return container; }
		}


		public ScopeEntryType Type {
			get { return type; }
			set { type = value; }
		}

		#endregion

		#region IXmlSerializable methods

		public override void ReadXml(XmlReader reader) {
			while (reader.Read()) {
				if (reader.NodeType == XmlNodeType.Element) {
					switch (reader.Name) {
						case scopeNodeTag:
							// Enum.Parse is case-sensitive and throws on a name that is not
							// defined. That matches the output of type.ToString() in WriteXml.
							if (reader.MoveToAttribute(typeAttributeName)) {
								type = (ScopeEntryType)Enum.Parse(typeof(ScopeEntryType), reader.ReadContentAsString());
							}
							// Returns from the attribute to the element, so the IsEmptyElement
							// test and the Read below act on the element itself.
							reader.MoveToElement();
							if (!reader.IsEmptyElement) {
								// Only the first child element becomes the container. If a later
								// scopeNode element appears in the same read, it overwrites type
								// and container.
								if (reader.Read()) {
									if (reader.IsStartElement()) {
										container = XmlTools.CreateFromReader<ContainerNode>(reader);
									}
								}
							}
							break;
						default:
							log.Warn("XmlNode '{0}' is unknown!", reader.Name);
							break;
					}
				}
			}
		}

		/// <summary>
		/// When container is null, only the element with its type attribute is written.
		/// </summary>
		public override void WriteXml(XmlWriter writer) {
			writer.WriteStartElement(scopeNodeTag);
			writer.WriteAttributeString(typeAttributeName, type.ToString());
			if (container != null) {
				container.WriteXml(writer);
			}
			writer.WriteEndElement();
		} 
		#endregion
	}
}
