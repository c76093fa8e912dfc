/*
 * Wraps a connector connection so it can be created on demand, and forwards every interface member
 * to it unchanged. Every call goes through the shared LazyItem. Its Item property returns a
 * supplied instance as is. When built with a factory, it calls the factory on the first member
 * access and caches the result. Because LazyItem treats a stored null as unset, a factory that
 * returns null is called again on the next member use. No call order is enforced here: Open, Close
 * and the rest reach the underlying connection in whatever order callers use them.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.Server;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.QcPasswordService.RequestAppliers
{
	/// <summary>
	/// One wrapped connection serves every implemented interface, so members of IInitialization,
	/// IBrowse, IDBConnector and the others all reach the same underlying object once it exists.
	/// </summary>
	class LazyConnectorConnection : IQcConnectorConnection, IInitialization, IBrowse, IImport, IObjectReferenceAttributesSupport, IConnectionPointSupport, ISyncStatusHandler, IDBConnector
	{
		/// <summary>
		/// Holds either the given connection or the factory, and is never reassigned after
		/// construction.
		/// </summary>
		LazyItem<IQcConnectorConnection> connector;

		/// <summary>
		/// The connection is used as given and no factory is stored, so if null is passed, every
		/// later member access sees null.
		/// </summary>
		public LazyConnectorConnection(IQcConnectorConnection connector)
		{
			this.connector = new LazyItem<IQcConnectorConnection>(connector);
		}

		/// <summary>
		/// The factory is not called here. Its first call happens on the first member access, which
		/// can be Open or even a read of State.
		/// </summary>
		public LazyConnectorConnection(Func<IQcConnectorConnection> connectorFactoryFunc)
		{
			connector = new LazyItem<IQcConnectorConnection>(connectorFactoryFunc);
		}

		#region IQcConnectorConnection

		public void Open()
		{
			// When a factory was supplied and Open is the first member used, this line runs the
			// factory, so factory failures surface here rather than at construction.
			connector.Item.Open();
		}

		public void Close()
		{
			connector.Item.Close();
		}

		public bool IsConnected()
		{
			// Even this query forces the factory to run, so there is no "not yet created" answer
			// of false.
			return connector.Item.IsConnected();
		}

		public AttributeSchemaCollection GetAttributes(string className)
		{
			return connector.Item.GetAttributes(className);
		}

		public ClassSchemaCollection GetClasses()
		{
			return connector.Item.GetClasses();
		}

		public Server.ConnectionState State
		{
			get { return connector.Item.State; }
		}

		#endregion

		#region IInitialization
		public bool IsSupportedIInitialization
		{
			get { return connector.Item.IsSupportedIInitialization; }
		}

		public SystemEntry Create(Torritix.QuickConnect.ServiceModel.Internal.Request request, Torritix.QuickConnect.UnifiedConnectorModel.QcAttributeNameCollection attributesToLoad)
		{
			return connector.Item.Create(request, attributesToLoad);
		}

		public SystemEntry Modify(SystemEntry targetObject, Torritix.QuickConnect.ServiceModel.Internal.Request request, Torritix.QuickConnect.UnifiedConnectorModel.QcAttributeNameCollection attributesToLoad)
		{
			return connector.Item.Modify(targetObject, request, attributesToLoad);
		}

		public SystemEntry Move(SystemEntry targetObject, IMoveRequest request, Torritix.QuickConnect.UnifiedConnectorModel.QcAttributeNameCollection attributesToLoad)
		{
			return connector.Item.Move(targetObject, request, attributesToLoad);
		}

		public SystemEntry Rename(SystemEntry targetObject, IRenameRequest request, Torritix.QuickConnect.UnifiedConnectorModel.QcAttributeNameCollection attributesToLoad)
		{
			return connector.Item.Rename(targetObject, request, attributesToLoad);
		}

		public void Delete(SystemEntry targetObject)
		{
			connector.Item.Delete(targetObject);
		}

		public QcAttributeNameCollection IdAttributes
		{
			// This property is write-only, and setting it creates the underlying connection just
			// to forward the value.
			set { connector.Item.IdAttributes = value; }
		}

		#endregion

		#region IBrowse

		public ContainerEntry LookupContainerById(string containerId)
		{
			return connector.Item.LookupContainerById(containerId);
		}

		public ContainerEntry LookupContainerByPath(string path)
		{
			return connector.Item.LookupContainerByPath(path);
		}

		public IEnumerable<ContainerEntry> GetChildren(ContainerEntry rootContainer)
		{
			return connector.Item.GetChildren(rootContainer);
		}

		public bool IsParent(ContainerEntry parentContainer, ContainerEntry possibleChildContainer)
		{
			return connector.Item.IsParent(parentContainer, possibleChildContainer);
		}

		public bool IsParent(ContainerEntry parentContainer, SystemEntry possibleChild)
		{
			return connector.Item.IsParent(parentContainer, possibleChild);
		}

		#endregion
	
		#region IImport

		public IEnumerable<SystemEntry> Import(ImportContext context)
		{
			// The sequence is returned exactly as the wrapped connection produces it, so any
			// deferred enumeration runs on that object, not in this wrapper.
			return connector.Item.Import(context);
		}

		public SystemEntry ReimportObject(SystemEntry objectToReimport, Torritix.QuickConnect.UnifiedConnectorModel.QcAttributeNameCollection attributesToLoad)
		{
			return connector.Item.ReimportObject(objectToReimport, attributesToLoad);
		}

		#endregion

		#region IObjectReferenceAttributesSupport

		public IEnumerable<SystemEntry> GetObjectReferenceAttributeValues(SystemEntry targetObject, string attributeName, Torritix.QuickConnect.UnifiedConnectorModel.QcAttributeNameCollection attributesToLoad)
		{
			return connector.Item.GetObjectReferenceAttributeValues(targetObject, attributeName, attributesToLoad);
		}

		public void UpdateObjectReferenceAttributeValues(SystemEntry targetObject, string attributeName, QcAttributeOperation operation, IEnumerable<SystemEntry> values)
		{
			connector.Item.UpdateObjectReferenceAttributeValues(targetObject, attributeName, operation, values);
		}

		#endregion

		#region IConnectionPointSupport

		public IEnumerable<IConnectionPointDescription> EnumerateConnectionPoints(Guid protocolGuid)
		{
			return connector.Item.EnumerateConnectionPoints(protocolGuid);
		}

		public void SaveConnectionPoint(IConnectionPointDescription connectionPointDescription)
		{
			connector.Item.SaveConnectionPoint(connectionPointDescription);
		}

		public void DeleteConnectionPoint(IConnectionPointDescription connectionPointDescription)
		{
			connector.Item.DeleteConnectionPoint(connectionPointDescription);
		}

		#endregion

		#region ISyncStatusHandler

		public void HandleObjectSyncStatus(ObjectSyncStatus status)
		{
			connector.Item.HandleObjectSyncStatus(status);
		}

		#endregion

		#region IDBConnector

		public IEnumerable<string> GetDatabases(Torritix.QuickConnect.UnifiedConnectorModel.IConnectionParameterCollection connectionParameters)
		{
			return connector.Item.GetDatabases(connectionParameters);
		}

		public IEnumerable<string> GetServers()
		{
			return connector.Item.GetServers();
		}

		public IEnumerable<string> GetTables(Torritix.QuickConnect.UnifiedConnectorModel.IConnectionParameterCollection connectionParameters)
		{
			return connector.Item.GetTables(connectionParameters);
		}

		public IEnumerable<object[]> PreviewQuery(string queryContainer, int limitCount)
		{
			// limitCount is passed through without checks, and any range handling is left to the
			// wrapped connection.
			return connector.Item.PreviewQuery(queryContainer, limitCount);
		}

		#endregion
	}
}
