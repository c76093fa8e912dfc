/*
 * WCF service contract for working with a connected system through a connector: connecting,
 * browsing containers, reading schema, previewing and importing objects, and creating, modifying,
 * moving, renaming or deleting them. SessionMode.Required makes every client proxy hold a service
 * session, so state set by Connect, BrowseInit or channel creation can carry over to later calls
 * on the same proxy. Bulk reads are paged: BrowseNext reports the last page through an out flag,
 * while import and children reads first return a Guid cookie and are then fetched with a page
 * size.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using JalneBex.Common.Configuration;
using JalneBex.Common.Requests;
using JalneBex.Common.Schema;
using JalneBex.ConnectorModel;

namespace JalneBex.ServiceModel
{
	/// <summary>
	/// Registering ConnectionParameterCollection as a known type lets parameters typed as
	/// IConnectionParameterCollection carry that concrete class through serialization.
	/// </summary>
	[ServiceContract(
		SessionMode = SessionMode.Required,
		Namespace = "QcService.IConnectorProxy")]
	[ServiceKnownType(typeof(ConnectionParameterCollection))]
	public interface IConnectorProxy
	{
		/// <summary>
		/// A connection failure comes back as a fault.
		/// </summary>
		[OperationContract]
		void Connect(string connectorId, IConnectionParameterCollection connectionParameters);

		/// <summary>
		/// WCF operation names must be unique within a contract, so this Connect overload is
		/// exposed as ConnectByConnection.
		/// </summary>
		[OperationContract(Name = "ConnectByConnection")]
		void Connect(Connection connConfig);

		[OperationContract]
		void Disconnect();

		[OperationContract]
		bool BrowseInit(ContainerEntry rootContainer);

		[OperationContract]
		ContainerEntry LookupContainerById(string containerId);

		[OperationContract]
		ContainerEntry LookupContainerByPath(string path);

		[OperationContract]
		bool IsParent(ContainerEntry parentContainer, ContainerEntry possibleChildContainer);

		/// <summary>
		/// This overload needs its own WCF name for the same reason as ConnectByConnection.
		/// </summary>
		[OperationContract(Name = "IsParentForSystemEntry")]
		bool IsParent(ContainerEntry parentContainer, SystemEntry possibleChild);

		/// <summary>
		/// count sets how many containers this call asks for, and isLastPage tells the caller when
		/// to stop calling.
		/// </summary>
		[OperationContract]
		List<ContainerEntry> BrowseNext(int count, out bool isLastPage);

		[OperationContract]
		Schema GetSchema();

		[OperationContract]
		ClassSchemaCollection GetClasses();

		[OperationContract]
		AttributeSchemaCollection GetAttributes(string className);

		[OperationContract]
		List<SystemEntry> Preview(string objectType, List<string> attributesToLoad, int maxCount);

		[OperationContract]
		SystemEntry ReimportObject(SystemEntry objectToReimport, List<string> attributesToLoad);

		[OperationContract(Name = "CreateImportChannel")]
		Guid CreateImportChannel(string objectType, List<string> attributesToLoad, List<ScopeEntry> scope, Filter filter);

		/// <summary>
		/// This second CreateImportChannel overload adds uniqueIdAttributes and is exposed under
		/// its own WCF name.
		/// </summary>
		[OperationContract(Name = "CreateImportChannelWithUniqueAttributes")]
		Guid CreateImportChannel(string objectType, List<string> attributesToLoad, List<ScopeEntry> scope,
		                         Filter filter, QcAttributeNameCollection uniqueIdAttributes);

		/// <summary>
		/// Reads the next page of the channel that CreateImportChannel opened.
		/// </summary>
		[OperationContract]
		IList<SystemEntry> GetImportedObjects(Guid cookie, int pageSize);

		/// <summary>
		/// Returns a cookie Guid that GetChildren below reads page by page with pageSize, in the
		/// same way as the import channel.
		/// </summary>
		[OperationContract]
		Guid CreateChildrenChannel(ContainerEntry rootContainer);

		[OperationContract]
		IList<ContainerEntry> GetChildren(Guid cookie, int pageSize);

		[OperationContract]
		SystemEntry CreateObject(Request createRequest, List<string> attributesToLoad);

		[OperationContract]
		void DeleteObject(SystemEntry targetObject);

		[OperationContract]
		SystemEntry ModifyObject(SystemEntry targetObject, Request modifyRequest, List<string> attributesToLoad);

		[OperationContract]
		SystemEntry MoveObject(SystemEntry targetObject, Request moveRequest, List<string> attributesToLoad);

		[OperationContract]
		SystemEntry RenameObject(SystemEntry targetObject, Request renameRequest, List<string> attributesToLoad);

		[OperationContract]
		IEnumerable<String> GetServers();
		[OperationContract]
		IEnumerable<String> GetDatabases(IConnectionParameterCollection connectionParameters);
		[OperationContract]
		IEnumerable<String> GetTables(IConnectionParameterCollection connectionParameters);
		/// <summary>
		/// DBNull is declared as a known type because preview rows are object arrays, and database
		/// nulls inside them must serialize.
		/// </summary>
		[OperationContract]
		[ServiceKnownType(typeof(System.DBNull))]
		IEnumerable<object[]> PreviewQuery(string queryContainer, int limitCount);

	}
}
