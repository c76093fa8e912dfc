using System;
using System.Collections.Generic;
using System.ServiceModel;
using JalneBex.ServiceModel.DataContracts.PasswordManagerContracts;

namespace JalneBex.ServiceModel
{
	/// <summary>
	/// Sessions are allowed but not required, so each call stands on its own.
	/// </summary>
	[ServiceContract(
		SessionMode = SessionMode.Allowed,
		Namespace = "QcService.IPasswordManager")]
	public interface IPasswordManager
	{
		/// <summary>
		/// Returns all connections defined in QC, regardless of whether they are enabled for password synchronization or not.
		/// </summary>
		/// <returns>All connections defined in Quest Connector</returns>
		[OperationContract]
		IEnumerable<ConnectionEntry> GetAllAvailableConnections();

		/// <summary>
		/// Returns connections defined in QC, in which user with <paramref name="userObjectGuid"/> guid has mapped connection.
		/// Only connections with enabled password synchronization are returned.
		/// </summary>
		/// <param name="userObjectGuid">Guid of the user</param>
		/// <returns>Connections, in which user with <paramref name="userObjectGuid"/> guid has mapped connection</returns>
		[OperationContract]
		IEnumerable<ConnectionEntry> GetAvailableConnectionsForUser(Guid userObjectGuid);

		/// <summary>
		/// Sets new password of the user with <paramref name="userObjectGuid"/> guid
		/// in the connections specified in <paramref name="connections"/> list.
		/// </summary>
		/// <param name="userObjectGuid">Guid of the user</param>
		/// <param name="newPassword">New password for the user</param>
		/// <param name="connections">List of connections in which user wants to set new password</param>
		/// <param name="errors">Errors occured during reset password operations, if any. Key of the dictionary is the name of the connection</param>
		/// <returns>true if password was set successfully, otherwise false</returns>
		[OperationContract]
		bool ResetPassword(Guid userObjectGuid, string newPassword, IEnumerable<ConnectionEntry> connections,
			out IDictionary<string, string> errors);

		/// <summary>
		/// Changes password of the user with <paramref name="userObjectGuid"/> guid
		/// in the connections specified in <paramref name="connections"/> list.
		/// </summary>
		/// <param name="userObjectGuid">Guid of the user</param>
		/// <param name="oldPassword">Old password of the user</param>
		/// <param name="newPassword">New password for the user</param>
		/// <param name="connections">List of connections in which user wants to change password</param>
		/// <param name="errors">Errors occured during change password operations, if any. Key of the dictionary is the name of the connection</param>
		/// <returns>true if password was changed successfully, otherwise false</returns>
		[OperationContract]
		bool ChangePassword(Guid userObjectGuid, string oldPassword, string newPassword,
			IEnumerable<ConnectionEntry> connections, out IDictionary<string, string> errors);
	}
}
