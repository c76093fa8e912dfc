/*
 * A WCF client proxy that forwards every IConnectorProxy operation unchanged to the channel
 * supplied by ClientBase. The constructors map one-to-one onto ClientBase overloads, choosing an
 * endpoint either from configuration by name or from an explicit binding and address. Several
 * operations work in pairs: a call that opens a channel returns a Guid cookie, a paging call takes
 * that cookie, and DisposeChannel releases it. BrowseInit and BrowseNext pair the same way, with
 * paging driven by the caller.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
	/// <summary>
	/// No method here checks arguments, caches results or retries, so service faults and
	/// communication exceptions reach the caller directly.
	/// </summary>
	public class ConnectorProxyClient : ClientBase<IConnectorProxy>, IConnectorProxy
	{
		/// <summary>
		/// Uses the endpoint for this contract found in configuration; ClientBase throws if none or
		/// more than one is defined.
		/// </summary>
		public ConnectorProxyClient()
		{
		}

		public ConnectorProxyClient(string endpointConfigurationName) : base(endpointConfigurationName)
		{
		}

		public ConnectorProxyClient(string endpointConfigurationName, string remoteAddress) : base(endpointConfigurationName, remoteAddress)
		{
		}

		public ConnectorProxyClient(string endpointConfigurationName, EndpointAddress remoteAddress) : base(endpointConfigurationName, remoteAddress)
		{
		}

		/// <summary>
		/// The only constructor that needs no configuration entry, since binding and address are
		/// given directly.
		/// </summary>
		public ConnectorProxyClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
		{
		}

		public void Connect(Connection connConfig)
		{
			this.Channel.Connect(connConfig);
		}

		public void Connect(string connectorId, UnifiedConnectorModel.IConnectionParameterCollection connectionParameters)
		{
			this.Channel.Connect(connectorId, connectionParameters);
		}

		public void Disconnect()
		{
			this.Channel.Disconnect();
		}

		public UnifiedConnectorModel.ContainerEntry LookupContainerById(string containerId)
		{
			return this.Channel.LookupContainerById(containerId);
		}

		public UnifiedConnectorModel.ContainerEntry LookupContainerByPath(string path)
		{
			return this.Channel.LookupContainerByPath(path);
		}

		public bool IsParent(UnifiedConnectorModel.ContainerEntry parentContainer, UnifiedConnectorModel.ContainerEntry possibleChildContainer)
		{
			return this.Channel.IsParent(parentContainer, possibleChildContainer);
		}

		public bool IsParent(UnifiedConnectorModel.ContainerEntry parentContainer, UnifiedConnectorModel.SystemEntry possibleChild)
		{
			return this.Channel.IsParent(parentContainer, possibleChild);
		}

		public bool BrowseInit(UnifiedConnectorModel.ContainerEntry rootContainer)
		{
			return this.Channel.BrowseInit(rootContainer);
		}

		/// <summary>
		/// isLastPage is filled from the service reply, and the caller keeps requesting pages of
		/// count entries until it is true.
		/// </summary>
		public List<UnifiedConnectorModel.ContainerEntry> BrowseNext(int count, out bool isLastPage)
		{
			return this.Channel.BrowseNext(count, out isLastPage);
		}

		public ClassSchemaCollection GetClasses()
		{
			return this.Channel.GetClasses();
		}

		public AttributeSchemaCollection GetAttributes(string className)
		{
			return this.Channel.GetAttributes(className);
		}

		public List<UnifiedConnectorModel.SystemEntry> Preview(string objectType, List<string> attributesToLoad, int maxCount)
		{
			return this.Channel.Preview(objectType, attributesToLoad, maxCount);
		}

		public UnifiedConnectorModel.SystemEntry ReimportObject(UnifiedConnectorModel.SystemEntry objectToReimport, List<string> attributesToLoad)
		{
			return this.Channel.ReimportObject(objectToReimport, attributesToLoad);
		}

		/// <summary>
		/// The returned Guid is the cookie for GetImportedObjects and should later be passed to
		/// DisposeChannel.
		/// </summary>
		public Guid CreateImportChannel(string objectType, List<string> attributesToLoad, List<UnifiedConnectorModel.ScopeEntry> scope, Filter filter)
		{
			return this.Channel.CreateImportChannel(objectType, attributesToLoad, scope, filter);
		}

		/// <summary>
		/// Same as the overload above, but also sends the attributes that uniquely identify an
		/// object.
		/// </summary>
		public Guid CreateImportChannel(string objectType, List<string> attributesToLoad, List<UnifiedConnectorModel.ScopeEntry> scope, Filter filter, UnifiedConnectorModel.QcAttributeNameCollection uniqueIdAttributes)
		{
			return this.Channel.CreateImportChannel(objectType, attributesToLoad, scope, filter, uniqueIdAttributes);
		}

		/// <summary>
		/// Reads the next page of up to pageSize objects for the channel identified by cookie.
		/// </summary>
		public IList<UnifiedConnectorModel.SystemEntry> GetImportedObjects(Guid cookie, int pageSize)
		{
			return this.Channel.GetImportedObjects(cookie, pageSize);
		}

		/// <summary>
		/// The returned cookie feeds GetChildren and is released through DisposeChannel.
		/// </summary>
		public Guid CreateChildrenChannel(UnifiedConnectorModel.ContainerEntry rootContainer)
		{
			return this.Channel.CreateChildrenChannel(rootContainer);
		}

		public IList<UnifiedConnectorModel.ContainerEntry> GetChildren(Guid cookie, int pageSize)
		{
			return this.Channel.GetChildren(cookie, pageSize);
		}

		public UnifiedConnectorModel.SystemEntry CreateObject(Request createRequest, List<string> attributesToLoad)
		{
			return this.Channel.CreateObject(createRequest, attributesToLoad);
		}

		public UnifiedConnectorModel.SystemEntry ModifyObject(UnifiedConnectorModel.SystemEntry targetObject, Request modifyRequest, List<string> attributesToLoad)
		{
			return this.Channel.ModifyObject(targetObject, modifyRequest, attributesToLoad);
		}

		public UnifiedConnectorModel.SystemEntry MoveObject(UnifiedConnectorModel.SystemEntry targetObject, Request moveRequest, List<string> attributesToLoad)
		{
			return this.Channel.MoveObject(targetObject, moveRequest, attributesToLoad);
		}

		public UnifiedConnectorModel.SystemEntry RenameObject(UnifiedConnectorModel.SystemEntry targetObject, Request renameRequest, List<string> attributesToLoad)
		{
			return this.Channel.RenameObject(targetObject, renameRequest, attributesToLoad);
		}

		public void DeleteObject(UnifiedConnectorModel.SystemEntry targetObject)
		{
			this.Channel.DeleteObject(targetObject);
		}

		/// <summary>
		/// The boolean result comes from the service unchanged; this class keeps no record of open
		/// cookies.
		/// </summary>
		public bool DisposeChannel(Guid cookie)
		{
			return this.Channel.DisposeChannel(cookie);
		}

		public IEnumerable<string> GetServers()
		{
			return this.Channel.GetServers();
		}

		/// <summary>
		/// Takes explicit connection parameters, so it can be used to list databases without going
		/// through Connect.
		/// </summary>
		public IEnumerable<string> GetDatabases(UnifiedConnectorModel.IConnectionParameterCollection connectionParameters)
		{
			return this.Channel.GetDatabases(connectionParameters);
		}

		public IEnumerable<string> GetTables(UnifiedConnectorModel.IConnectionParameterCollection connectionParameters)
		{
			return this.Channel.GetTables(connectionParameters);
		}

		/// <summary>
		/// Each row comes back as an object array, with limitCount passed to the service as given.
		/// </summary>
		public IEnumerable<object[]> PreviewQuery(string queryContainer, int limitCount)
		{
			return this.Channel.PreviewQuery(queryContainer, limitCount);
		}

	}
}
