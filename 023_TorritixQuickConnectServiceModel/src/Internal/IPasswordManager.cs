using System.Collections.Generic;
using System.ServiceModel;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// Serivce operation contract for exposing a password in a QC service instance.
    /// </summary>
    [ServiceContract(
         SessionMode = System.ServiceModel.SessionMode.Allowed,
         Namespace = "QuickConnect")]
    public interface IPasswordManager
    {
        ///<summary>
        /// Operation for getting all connections that are available for password synchronization.
        ///</summary>
        ///<returns></returns>
        [OperationContract]
        IEnumerable<ConnectionEntry> GetAllAvailableConnections();

        ///<summary>
        /// Returns all connections that are available for password synchronization.
        ///</summary>
        ///<returns></returns>
        [OperationContract]
        IEnumerable<ConnectionEntry> GetAvailableConnectionsForUser(System.Guid userObjectGuid);

        ///<summary>
        /// Resets the password for the specified user on all connected systems.
        ///</summary>
        ///<param name="userObjectGuid">SourceEntry object GUID</param>
        ///<param name="newPassword">The new password to reset</param>
        ///<param name="connections">Connections to use.</param>
        ///<param name="errors"></param>
        ///<returns></returns>
        [OperationContract]
        bool ResetPassword(System.Guid userObjectGuid, string newPassword, IEnumerable<ConnectionEntry> connections, out IDictionary<string, string> errors);
        
        ///<summary>
        /// Changes the password for the specified user on all connected systems.
        ///</summary>
        ///<param name="userObjectGuid">SourceEntry object GUID</param>
        ///<param name="oldPassword">The previous password.</param>
        ///<param name="newPassword">The new password.</param>
        ///<param name="connections">Connections to use.</param>
        ///<param name="errors"></param>
        ///<returns></returns>
        [OperationContract]
        bool ChangePassword(System.Guid userObjectGuid, string oldPassword, string newPassword, IEnumerable<ConnectionEntry> connections, out IDictionary<string, string> errors);
    }
}
