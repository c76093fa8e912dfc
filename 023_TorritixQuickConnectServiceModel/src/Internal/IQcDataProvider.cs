using System;
using System.Collections.Generic;
using System.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel;


namespace Torritix.QuickConnect.ServiceModel.Internal
{
	/// <summary>
	/// Serivce operation contract for exposing a data provider in a QC instance.
	/// </summary>
	[ServiceContract(
				SessionMode = System.ServiceModel.SessionMode.Allowed,
				Namespace = "QuickConnect")]
	public interface IQcDataProvider
	{
		///<summary>
		/// Operation for getting all connections that are available for password synchronization.
		///</summary>
		///<returns></returns>
		[OperationContract]
		IEnumerable<ConnectionEntry> GetAllAvailableConnections();

		///<summary>
		/// Gets a list of mapped objects.
		///</summary>
		///<param name="objectGuid">the SourceEntry guid</param>
		///<param name="connectedSystem">the connection to query</param>
		///<returns></returns>
		[OperationContract]
		SystemEntry GetMappedObject(Guid objectGuid, ConnectionEntry connectedSystem);
	}
}
