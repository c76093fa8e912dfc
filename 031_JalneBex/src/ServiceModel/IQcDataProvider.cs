using System;
using System.Collections.Generic;
using System.ServiceModel;
using JalneBex.ConnectorModel;
using JalneBex.ServiceModel.DataContracts.PasswordManagerContracts;

namespace JalneBex.ServiceModel
{
	/// <summary>
	/// Calls carry no session state.
	/// </summary>
	[ServiceContract(
		SessionMode = SessionMode.Allowed,
	Namespace = "QcService.IQcDataProvider")]
	public interface IQcDataProvider
	{
		/// <summary>
		/// Returns all connections defined in QC, regardless of whether they are enabled for password synchronization or not.
		/// </summary>
		/// <returns>All connections defined in Quest Connector</returns>
		[OperationContract]
		IEnumerable<ConnectionEntry> GetAllAvailableConnections();

		/// <summary>
		/// Returns system entry of the object in the connector of <paramref name="connectedSystem"/> by its GUID
		/// </summary>
		/// <param name="objectGuid">Guid of the object to get</param>
		/// <param name="connectedSystem">Connector of the object to get</param>
		/// <returns>System entry of the object in the connector of <paramref name="connectedSystem"/> by its GUID</returns>
		[OperationContract]
		SystemEntry GetMappedObject(Guid objectGuid, ConnectionEntry connectedSystem);

	}
}
