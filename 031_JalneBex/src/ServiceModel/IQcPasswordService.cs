/*
 * WCF contract, using the default session mode, that receives password changes to apply to the
 * listed connection ids. A change arrives either as one identity with its UTC time or as a batch
 * of ChangePasswordEntry items.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using JalneBex.ServiceModel.DataContracts.QcPasswordService;

namespace JalneBex.ServiceModel
{
	[ServiceContract(Namespace = "QcService.IPasswordService")]
	public interface IQcPasswordService
	{
		[OperationContract]
		void SyncPassword(
			DateTime utcTime,
			string id,
			string objectType,
			string password,
			IList<Guid> connectionIds);

		[OperationContract]
		void SyncPasswords(
			IList<ChangePasswordEntry> entries,
			IList<Guid> connectionIds);
	}
}
