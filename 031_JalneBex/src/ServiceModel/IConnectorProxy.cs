using System;
using System.Collections.Generic;
using System.ServiceModel;
using JalneBex.Common.Configuration;
using JalneBex.Common.Schema;
using JalneBex.ConnectorModel;

namespace JalneBex.ServiceModel
{
	/// <summary>
	/// A session is required, so Connect must be called before browsing on the same channel.
	/// </summary>
	[ServiceContract(
		SessionMode = SessionMode.Required,
		Namespace = "QcService.IConnectorProxy")]
	[ServiceKnownType(typeof(ConnectionParameterCollection))]
	public interface IConnectorProxy
	{
		/// <summary>
		/// The bool reports success, and the string carries the error text.
		/// </summary>
		[OperationContract]
		KeyValuePair<bool, string> Connect(string connectorId, IConnectionParameterCollection connectionParameters);

		[OperationContract]
		void Disconnect();

		[OperationContract]
		bool BrowseInit(string rootPath);

		[OperationContract]
		ContainerEntry LookupContainerById(string containerId);

		[OperationContract]
		bool IsParent(ContainerEntry parentContainer, ContainerEntry possibleChildContainer);

		/// <summary>
		/// Call BrowseInit first. isLastPage is true once no more pages remain.
		/// </summary>
		[OperationContract]
		List<ContainerEntry> BrowseNext(int count, out bool isLastPage);

		[OperationContract]
		Schema GetSchema();

		/// <summary>
		/// maxCount limits how many rows are returned.
		/// </summary>
		[OperationContract]
		List<SystemEntry> Preview(string objectType, List<string> attributesToLoad, int maxCount);

		[OperationContract]
		IEnumerable<String> GetServers();
		[OperationContract]
		IEnumerable<String> GetDatabases(IConnectionParameterCollection connectionParameters);
		[OperationContract]
		IEnumerable<String> GetTables(IConnectionParameterCollection connectionParameters);
		/// <summary>
		/// DBNull is a known type because query cells can hold database nulls.
		/// </summary>
		[OperationContract]
		[ServiceKnownType(typeof(System.DBNull))]
		IEnumerable<object[]> PreviewQuery(string queryContainer, int limitCount);

	}
}
