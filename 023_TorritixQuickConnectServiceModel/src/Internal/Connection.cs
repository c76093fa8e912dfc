using System;
using System.Collections.Generic;
using System.Xml;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
	/// <summary>
	/// The stored configuration of one connection: the connector it uses and the parameters it
	/// connects with, the attributes that identify its objects, the scope and per-object-type
	/// filters of its data, its extension handlers and its sharing, duplicate-anchor and password
	/// sync settings. The service keeps it as the XML that WriteXml produces.
	/// </summary>
	public class Connection : IdentifiedConfigurationObject<Connection>
	{
		// The element and attribute names of the 5.x connection, which the migration reads with
		// this class; what came later (remote access, sharing, duplicate anchors, extension
		// handlers) is written beside them.
		private const string connectionTag = "connection";
		private const string uniqueIdTag = "uniqueId";
		private const string uniqueIdAttributeTag = "uniqueIdAttr";
		private const string connectionParamsTag = "connectionParams";
		private const string remoteAccessParametersTag = "remoteAccessParameters";
		private const string parameterTag = "parameter";
		private const string scopeTag = "scope";
		private const string scopeNodeTag = "scopeNode";
		private const string filtersTag = "filters";
		private const string objectTypeFilterTag = "objectTypeFilter";
		private const string filterTag = "filter";
		private const string pwdSyncOptionsTag = "pwdSyncOptions";
		private const string extensionHandlersTag = "extensionHandlers";
		private const string extensionHandlerTag = "connectionExtensionHandler";

		private const string idAttributeName = "id";
		private const string nameAttributeName = "name";
		private const string descriptionAttributeName = "description";
		private const string connectorIdAttributeName = "connectorId";
		private const string isSharedAttributeName = "isShared";
		private const string dupAnchorStrategyAttributeName = "dupAnchorStrategy";
		private const string isPwdSyncEnabledAttributeName = "isPwdSyncEnabled";
		private const string objectTypeAttributeName = "objectType";

		private readonly ConnectionParameterCollection connectionParameters = new ConnectionParameterCollection();
		private readonly ConnectionParameterCollection remoteAccessParameters = new ConnectionParameterCollection();
		private readonly QcAttributeNameCollection uniqueIdAttributes = new QcAttributeNameCollection();
		private readonly ScopeNodeCollection scope = new ScopeNodeCollection();
		private readonly Dictionary<string, Filter> filters = new Dictionary<string, Filter>(StringComparer.OrdinalIgnoreCase);
		private readonly ConnectionExtensionHandlers extensionHandlers = new ConnectionExtensionHandlers();
		private readonly PasswordSynchronizationOptions passwordSyncOptions = new PasswordSynchronizationOptions();

		public Connection()
		{
		}

		public Connection(Guid id)
			: base(id)
		{
		}

		public string Name { get; set; }

		public string Description { get; set; }

		public string ConnectorId { get; set; }

		public bool IsShared { get; set; }

		/// <summary>
		/// What an import does when two objects give the same anchor.
		/// </summary>
		public AnchorStrategy DupAnchorStrategy { get; set; }

		public ConnectionParameterCollection ConnectionParameters
		{
			get { return connectionParameters; }
		}

		/// <summary>
		/// Where and as whom a remote connector host is reached, by the names in
		/// RemoteConnectionParameterNames.
		/// </summary>
		public ConnectionParameterCollection RemoteAccessParameters
		{
			get { return remoteAccessParameters; }
		}

		/// <summary>
		/// True when the remote-access parameters say the connector runs in a remote connectors
		/// host; a connection without that parameter uses a local connector.
		/// </summary>
		public bool UseRemoteConnector
		{
			get
			{
				bool value;
				return remoteAccessParameters.Contains(RemoteConnectionParameterNames.UseRemoteConnector)
					&& bool.TryParse(remoteAccessParameters[RemoteConnectionParameterNames.UseRemoteConnector].Value, out value)
					&& value;
			}
		}

		public QcAttributeNameCollection UniqueIdAttributes
		{
			get { return uniqueIdAttributes; }
		}

		public ScopeNodeCollection Scope
		{
			get { return scope; }
		}

		/// <summary>
		/// The filter of each object type, keyed by the type's name regardless of case.
		/// </summary>
		public IDictionary<string, Filter> Filters
		{
			get { return filters; }
		}

		public ConnectionExtensionHandlers ExtensionHandlers
		{
			get { return extensionHandlers; }
		}

		public PasswordSynchronizationOptions PasswordSyncOptions
		{
			get { return passwordSyncOptions; }
		}

		public override string ToString()
		{
			return Name;
		}

		public override void ReadXml(XmlReader reader)
		{
			while (reader.Read())
			{
				if (reader.NodeType != XmlNodeType.Element)
					continue;

				switch (reader.Name)
				{
					case connectionTag:
						if (reader.MoveToAttribute(idAttributeName))
							Id = new Guid(reader.ReadContentAsString());
						if (reader.MoveToAttribute(nameAttributeName))
							Name = reader.ReadContentAsString();
						if (reader.MoveToAttribute(descriptionAttributeName))
							Description = reader.ReadContentAsString();
						if (reader.MoveToAttribute(connectorIdAttributeName))
							ConnectorId = reader.ReadContentAsString();
						if (reader.MoveToAttribute(isSharedAttributeName))
							IsShared = reader.ReadContentAsBoolean();
						if (reader.MoveToAttribute(dupAnchorStrategyAttributeName))
							DupAnchorStrategy = (AnchorStrategy)Enum.Parse(typeof(AnchorStrategy), reader.ReadContentAsString());
						break;
					case uniqueIdAttributeTag:
						uniqueIdAttributes.Add(reader.ReadString());
						break;
					case connectionParamsTag:
						ReadItems(reader, parameterTag, r => connectionParameters.Add(r.CreateFromReader<ConnectionParameter>(false)));
						break;
					case remoteAccessParametersTag:
						ReadItems(reader, parameterTag, r => remoteAccessParameters.Add(r.CreateFromReader<ConnectionParameter>(false)));
						break;
					case scopeTag:
						ReadItems(reader, scopeNodeTag, r => scope.Add(r.CreateFromReader<ScopeNode>(false)));
						break;
					case filtersTag:
						ReadItems(reader, objectTypeFilterTag, ReadObjectFilter);
						break;
					case pwdSyncOptionsTag:
						if (reader.MoveToAttribute(isPwdSyncEnabledAttributeName))
							passwordSyncOptions.IsPasswordSyncEnabled = reader.ReadContentAsBoolean();
						break;
					case extensionHandlersTag:
						ReadItems(reader, extensionHandlerTag, r => extensionHandlers.Add(r.CreateFromReader<ConnectionExtensionHandler>(false)));
						break;
				}
			}
		}

		/// <summary>
		/// Hands each child element named itemTag of the element the reader stands on to readItem,
		/// which must leave the reader on the item's end tag. The reader ends on the element's end
		/// tag.
		/// </summary>
		private static void ReadItems(XmlReader reader, string itemTag, Action<XmlReader> readItem)
		{
			reader.ReadInOuterScope<object>(null, (r, unused) =>
			{
				while (r.Read())
				{
					if (r.NodeType == XmlNodeType.Element && r.Depth == 1 && r.Name == itemTag)
						readItem(r);
				}
			}, false);
		}

		private void ReadObjectFilter(XmlReader reader)
		{
			string objectType = reader.GetAttribute(objectTypeAttributeName);
			if (objectType != null && reader.ReadToDescendant(filterTag))
			{
				filters[objectType] = reader.CreateFromReader<Filter>(false);
			}
		}

		public override void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement(connectionTag);
			writer.WriteAttributeString(idAttributeName, Id.ToString("B"));
			if (Name != null)
				writer.WriteAttributeString(nameAttributeName, Name);
			if (Description != null)
				writer.WriteAttributeString(descriptionAttributeName, Description);
			if (ConnectorId != null)
				writer.WriteAttributeString(connectorIdAttributeName, ConnectorId);
			writer.WriteAttributeString(isSharedAttributeName, XmlConvert.ToString(IsShared));
			writer.WriteAttributeString(dupAnchorStrategyAttributeName, DupAnchorStrategy.ToString());

			writer.WriteStartElement(uniqueIdTag);
			foreach (string attributeName in uniqueIdAttributes)
				writer.WriteElementString(uniqueIdAttributeTag, attributeName);
			writer.WriteEndElement();

			writer.WriteStartElement(connectionParamsTag);
			foreach (ConnectionParameter parameter in connectionParameters)
				parameter.WriteXml(writer);
			writer.WriteEndElement();

			writer.WriteStartElement(remoteAccessParametersTag);
			foreach (ConnectionParameter parameter in remoteAccessParameters)
				parameter.WriteXml(writer);
			writer.WriteEndElement();

			writer.WriteStartElement(scopeTag);
			foreach (ScopeNode node in scope)
				node.WriteXml(writer);
			writer.WriteEndElement();

			writer.WriteStartElement(filtersTag);
			foreach (KeyValuePair<string, Filter> pair in filters)
			{
				writer.WriteStartElement(objectTypeFilterTag);
				writer.WriteAttributeString(objectTypeAttributeName, pair.Key);
				pair.Value.WriteXml(writer);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();

			writer.WriteStartElement(pwdSyncOptionsTag);
			writer.WriteAttributeString(isPwdSyncEnabledAttributeName, XmlConvert.ToString(passwordSyncOptions.IsPasswordSyncEnabled));
			writer.WriteEndElement();

			writer.WriteStartElement(extensionHandlersTag);
			foreach (ConnectionExtensionHandler handler in extensionHandlers)
				handler.WriteXml(writer);
			writer.WriteEndElement();

			writer.WriteEndElement();
		}
	}
}
