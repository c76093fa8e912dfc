/*
 * Declares the sessionful WCF contract for driving a connector remotely: choosing it, connecting,
 * browsing containers, reading schema, importing objects, and creating, changing, moving, renaming
 * or deleting them. Long lists follow a cookie pattern. A Create...Channel call returns a Guid,
 * the Get... or Enumerate... methods page through it with a page size, and DisposeChannel receives
 * it. The contract names a callback interface, so the server can call the client back over the
 * same session.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
	/// <summary>
	/// These known types let the serializer rebuild the concrete connection point and parameter
	/// collection classes wherever operations declare IConnectionPointDescription or
	/// IConnectionParameterCollection.
	/// </summary>
	[ServiceKnownType(typeof (ConnectionPointDescription))]
	[ServiceKnownType(typeof (ConnectionParameterCollection))]
	[ServiceContract(Namespace = "QuickConnect", SessionMode = SessionMode.Required,CallbackContract = typeof(IConnectorProxyReferenceAttributesCallback))]
	public interface IRemoteConnectorProxy
	{
		[OperationContract]
		void SetConnector(string connectorId);

		[OperationContract]
		void Connect(IConnectionParameterCollection connectionParameters);

		[OperationContract]
		void Disconnect();

		[OperationContract]
		bool IsConnected();

		[OperationContract]
		bool BrowseInit(ContainerEntry rootContainer);

		[OperationContract]
		bool IsSupportedIInitialization();

		[OperationContract]
		void SetIdAttributes(QcAttributeNameCollection IdAttributes);

		[OperationContract]
		ContainerEntry LookupContainerById(string containerId);

		[OperationContract]
		ContainerEntry LookupContainerByPath(string path);

      /// <summary>
      /// Both C# overloads are named IsParent, so each gets a distinct wire name. Clients call them
      /// by those names, and changing a Name breaks them.
      /// </summary>
      [OperationContract(Name = "IsParentForSystemEntry")]
      bool IsParent(ContainerEntry parentContainer, SystemEntry possibleChild);

      [OperationContract(Name = "IsParentForContainer")]
      bool IsParent(ContainerEntry parentContainer, ContainerEntry possibleChildContainer);

		/// <summary>
		/// Returns one page and sets the out flag to report whether it was the final page. WCF
		/// carries out parameters back in the reply message.
		/// </summary>
		[OperationContract]
		List<ContainerEntry> BrowseNext(int count, out bool isLastPage);

		[OperationContract]
		ClassSchemaCollection GetClasses();

		[OperationContract]
		AttributeSchemaCollection GetAttributes(string className);

		[OperationContract]
		SystemEntry ReimportObject(SystemEntry objectToReimport, List<string> attributesToLoad);

		[OperationContract]
		Guid CreateImportChannel(string objectType, List<string> attributesToLoad, List<ScopeEntry> scope);

		[OperationContract]
		IList<SystemEntry> GetImportedObjects(Guid cookie, int pageSize);

		[OperationContract]
		Guid CreateChildrenChannel(ContainerEntry rootContainer);

		[OperationContract]
		IList<ContainerEntry> GetChildren(Guid cookie, int pageSize);

		[OperationContract]
		SystemEntry CreateObject(Request createRequest, List<string> attributesToLoad);

		[OperationContract]
		SystemEntry ModifyObject(SystemEntry targetObject, Request modifyRequest, List<string> attributesToLoad);

		[OperationContract]
		SystemEntry MoveObject(SystemEntry targetObject, Request moveRequest, List<string> attributesToLoad);

		[OperationContract]
		SystemEntry RenameObject(SystemEntry targetObject, Request renameRequest, List<string> attributesToLoad);

		[OperationContract]
		void DeleteObject(SystemEntry targetObject);

		[OperationContract]
		bool DisposeChannel(Guid cookie);

		[OperationContract]
		Guid CreateServersChannel();

		[OperationContract]
      IList<string> GetServers(Guid cookie, int pageSize);

		[OperationContract]
		Guid CreateDatabasesChannel(IConnectionParameterCollection connectionParameters);

		[OperationContract]
      IList<string> GetDatabases(Guid cookie, int pageSize);

		[OperationContract]
		Guid CreateTablesChannel(IConnectionParameterCollection connectionParameters);

		[OperationContract]
      IList<string> GetTables(Guid cookie, int pageSize);

		[OperationContract]
		Guid CreatePreviewQueryChannel(string queryContainer, int limitCount);

		/// <summary>
		/// Rows are object arrays, so the serializer accepts only element types it knows.
		/// Registering DBNull lets database nulls travel inside a row instead of failing
		/// serialization.
		/// </summary>
		[OperationContract]
		[ServiceKnownType(typeof(DBNull))]
      IList<object[]> PreviewQuery(Guid cookie, int pageSize);

		[OperationContract]
		Guid CreateConnectionPointsChannel(Guid protocolGuid);

		[OperationContract]
		IList<IConnectionPointDescription> EnumerateConnectionPoints(Guid cookie, int pageSize);

		[OperationContract]
		void SaveConnectionPoint(IConnectionPointDescription connectionPointDescription);

		[OperationContract]
		void DeleteConnectionPoint(IConnectionPointDescription connectionPointDescription);

		[OperationContract]
		void HandleObjectSyncStatus(ObjectSyncStatus status);

		[OperationContract]
		Guid CreateObjectReferenceAttributValuesChannel(SystemEntry targetObject, string attributeName, List<string> attributesToLoad);

		[OperationContract]
		IList<SystemEntry> GetObjectReferenceAttributeValues(Guid cookie, int pageSize);

		[OperationContract]
		void UpdateObjectReferenceAttributeValues(SystemEntry targetObject, string attributeName, QcAttributeOperation operation, Guid cookie);
	}
}
