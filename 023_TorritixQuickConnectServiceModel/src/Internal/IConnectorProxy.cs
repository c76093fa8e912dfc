// File : IConnectorProxy.cs
// Desc : QC Connector Proxy Service Management Class

using System;
using System.Collections.Generic;
using System.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
	///<summary>
	/// Service operation contract for connector service - each connector in Quick Connect should implement these operation methods ...
	///</summary>
	[ServiceContract(SessionMode = System.ServiceModel.SessionMode.Required, Namespace = "QuickConnect")]
    [ServiceKnownType(typeof(ConnectionParameterCollection))]
	public interface IConnectorProxy
	{
		/// <summary>
		/// Connects with the specified connection parameters and connector settings.
		/// </summary>
		/// <param name="connConfig">The connection configuration parameters.</param>
        [OperationContract(Name = "ConnectByConnection")]
        void Connect(Connection connConfig);

        /// <summary>
        /// Connects with the specified connection parameters and connector settings.
        /// </summary>
        /// <param name="connectorId">the connector ID</param>
        /// <param name="connectionParameters">The connection's parameters.</param>
        [OperationContract]
        void Connect(string connectorId, IConnectionParameterCollection connectionParameters);

		///<summary>
		/// disconnect from the connector
		///</summary>
		[OperationContract]
		void Disconnect();

		///<summary>
		/// browse the connected system
		///</summary>
		///<param name="rootContainer">the container to start browse</param>
		///<returns></returns>
		[OperationContract]
		bool BrowseInit(ContainerEntry rootContainer);

        ///<summary>
        /// Lookup a container by Id. The container is usually constructed as system root
        /// and the Id is assigned to it after the lookup - usually by calling BrowseInit.
        ///</summary>
        ///<param name="containerId">the containerId to look for</param>
        ///<returns></returns>
        [OperationContract]
        ContainerEntry LookupContainerById(string containerId);

        ///<summary>
        /// Get a container by path.
        ///</summary>
        ///<param name="path">The path to look for.</param>
        ///<returns></returns>
        [OperationContract]
        ContainerEntry LookupContainerByPath(string path);

		///<summary>
		/// Is parent for the SystemEntry
		///</summary>
		///<param name="parentContainer">the parent container to check</param>
		///<param name="possibleChild">object to check</param>
		///<returns></returns>
		[OperationContract(Name = "IsParentForSystemEntry")]
		bool IsParent(ContainerEntry parentContainer, SystemEntry possibleChild);

        /// <summary>
        /// Is parent for the ContainerEntry
        /// </summary>
        /// <param name="parentContainer">the parent container to check</param>
        /// <param name="possibleChildContainer">the container to check for being a child</param>
        /// <returns></returns>
        [OperationContract(Name = "IsParentForContainer")]
        bool IsParent(ContainerEntry parentContainer, ContainerEntry possibleChildContainer);

		///<summary>
		/// fetches the next portion of the results from BrowseInit operation
		///</summary>
		///<param name="count">Size of the page to retrieve</param>
		///<param name="isLastPage">Indicates whether the last page is returned - i.e.
        ///	there are not any more entries to retrieve with <see cref="BrowseNext"/>.</param>
		///<returns></returns>
        [OperationContract]
        List<ContainerEntry> BrowseNext(int count, out bool isLastPage);

		///<summary>
		/// get the connected system schema : list of classes
		///</summary>
		///<returns></returns>
		[OperationContract]
		ClassSchemaCollection GetClasses();

		///<summary>
		/// get the connected system schema : list of attributes (for a specific class - optional)	
		///</summary>
		///<param name="className"></param>
		///<returns></returns>
		[OperationContract]
		AttributeSchemaCollection GetAttributes(string className);

		///<summary>
		/// preview of the connected system object
		///</summary>
		///<param name="objectType"></param>
		///<param name="attributesToLoad">the list of attributes to load</param>
		///<param name="maxCount">max count of objects to bring</param>
		///<returns></returns>
		///<remarks>
		///	this is quick look - not modifying entries
		///</remarks>
		[OperationContract]
        List<SystemEntry> Preview(string objectType, List<string> attributesToLoad, int maxCount);

		///<summary>
		/// reimport
		///</summary>
		///<param name="objectToReimport">the object to reimport</param>
		///<param name="attributesToLoad">the attributes to load</param>
		///<returns></returns>
		///<remarks>
		///	this is quick look - not modifying entries
		///</remarks>
		[OperationContract]
        SystemEntry ReimportObject(SystemEntry objectToReimport, List<string> attributesToLoad);

		/// <summary>
		/// create channel for get import objects
		/// </summary>
		/// <param name="objectType">One of the values returned by <see cref="GetClasses"/>.</param>
		/// <param name="attributesToLoad">The list of attributes to load</param>
		/// <param name="scope"></param>
		/// <param name="filter"></param>
		/// <returns></returns>
		[OperationContract(Name="CreateImportChannel")]
        [Obsolete]
		Guid CreateImportChannel(string objectType, List<string> attributesToLoad, List<ScopeEntry> scope, Filter filter);

        /// <summary>
        /// create channel for get import objects
        /// </summary>
        /// <param name="objectType">One of the values returned by <see cref="GetClasses"/>.</param>
        /// <param name="scope"></param>
        /// <param name="filter"></param>
        /// <param name="attributesToLoad">The list of attributes to load</param>
        /// <param name="uniqueIdAttributes">The list of all unique id attributes</param>
        /// <returns></returns>
        [OperationContract(Name = "CreateImportChannelWithUniqueAttributes")]
        Guid CreateImportChannel(string objectType, List<string> attributesToLoad, List<ScopeEntry> scope,
                                 Filter filter, QcAttributeNameCollection uniqueIdAttributes);

		/// <summary>
		/// fetches objects from a results set
		/// </summary>
		/// <param name="cookie">ID of the channel</param>
		/// <param name="pageSize">Size of the page to retrieve</param>
		/// <returns></returns>
		[OperationContract]
        IList<SystemEntry> GetImportedObjects(Guid cookie, int pageSize);

		///<summary>
		/// create channel for get a list of container children
		///</summary>
		///<param name="rootContainer"></param>
		///<returns></returns>
		[OperationContract]
		Guid CreateChildrenChannel(ContainerEntry rootContainer);

		///<summary>
		/// fetches objects from a results set
		///</summary>
		///<param name="cookie">ID of the channel</param>
		///<param name="pageSize">Size of the page to retrieve</param>
		///<returns></returns>
		[OperationContract]
        IList<ContainerEntry> GetChildren(Guid cookie, int pageSize);

		/// <summary>
		/// create object
		/// </summary>
		/// <param name="createRequest">create  atributes</param>
        /// <param name="attributesToLoad">the attributes to load</param>
		/// <returns></returns>
		[OperationContract]
		SystemEntry CreateObject(Request createRequest, List<string> attributesToLoad);

		/// <summary>
		/// Modify an object
		/// </summary>
		/// <param name="targetObject">target object to modify</param>
		/// <param name="modifyRequest">attributes to modify</param>
        /// <param name="attributesToLoad">the attributes to load</param>
		/// <returns></returns>
		[OperationContract]
		SystemEntry ModifyObject(SystemEntry targetObject, Request modifyRequest, List<string> attributesToLoad);

		/// <summary>
		/// Move/Rename an object
		/// </summary>
		/// <param name="targetObject">target object to modify</param>
		/// <param name="moveRequest">modify request definition</param>
        /// <param name="attributesToLoad">the attributes to load</param>
		/// <returns></returns>
		[OperationContract]
		SystemEntry MoveObject(SystemEntry targetObject, Request moveRequest, List<string> attributesToLoad);

		/// <summary>
		/// Move/Rename an object
		/// </summary>
		/// <param name="targetObject">target object to modify</param>
		/// <param name="renameRequest">modify request definition</param>
        /// <param name="attributesToLoad">the attributes to load</param>
		/// <returns></returns>
		[OperationContract]
		SystemEntry RenameObject(SystemEntry targetObject, Request renameRequest, List<string> attributesToLoad);

		/// <summary>
		/// Delete an object
		/// </summary>
		/// <param name="targetObject">target object to modify</param>
		/// <returns></returns>
		[OperationContract]
		void DeleteObject(SystemEntry targetObject);

		/// <summary>
		/// Disposes the channel.
		/// </summary>
		[OperationContract]
		bool DisposeChannel(Guid cookie);

		/// <summary>
		/// get list of available SQL servers
		/// </summary>
		/// <returns></returns>
		[OperationContract]
		IEnumerable<string> GetServers();

		/// <summary>
		/// get list of available databases on a server
		/// </summary>
		/// <param name="connectionParameters">The connection's parameters, which should contain 
		///	the ServerNameParameter and UserNameParameter with a valid values</param>
		/// <returns></returns>
		[OperationContract]
		IEnumerable<string> GetDatabases(IConnectionParameterCollection connectionParameters);

		/// <summary>
		/// get a list of available tables for selected database
		/// </summary>
		/// <param name="connectionParameters">The connection's parameters, which should contain 
		///	the ServerNameParameter, DatabaseNameParameter and UserNameParameter with a valid values</param>
		/// <returns></returns>
		[OperationContract]
		IEnumerable<string> GetTables(IConnectionParameterCollection connectionParameters);

		/// <summary>
		/// Preview a custom query
		/// </summary>
		/// <param name="queryContainer">the query to run</param>
		/// <param name="limitCount">maximum number of rows to return</param>
		/// <returns></returns>
		[OperationContract]
		[System.ServiceModel.ServiceKnownType(typeof(System.DBNull))]
		IEnumerable<object[]> PreviewQuery(string queryContainer, int limitCount);
	}

	/// <summary>
	/// Connector proxy callback interface.
	/// </summary>
	public interface IConnectorProxyReferenceAttributesCallback
	{
		/// <summary>
		/// fetches objects that have attributes, which refer to the current connector object type
		/// </summary>
		/// <param name="cookie">a channel id created using CreateImportChannel</param>
		/// <param name="pageSize">Size of the page to retrieve</param>
		/// <returns></returns>
		[OperationContract]
		IList<SystemEntry> GetReferenceAttributeValuesToUpdate(Guid cookie, int pageSize);
	}
}
