using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// Service operation contract for handling passwords changes for users.
    /// </summary>
	[ServiceContract(
		Namespace = "QuickConnect")]
    public interface IQcPasswordService
    {
        /// <summary>
        /// Changes the password for a user on all connected systems.
        /// </summary>
        /// <param name="id">SourceEntry ID</param>
        /// <param name="objectType">The type of the object to search for a user.</param>
        /// <param name="password">The new password</param>
        /// <param name="connectionIds">Ids of connected systems on which to apply changes.</param>
        /// <param name="utcTime">UTC time of password changing</param>
        [OperationContract]
        void SyncPassword(DateTime utcTime, string id, string objectType, string password, IList<Guid> connectionIds);

        /// <summary>
        /// Changes the password for several users on all connected systems.
        /// </summary>
        /// <param name="connectionIds">Ids of connected systems on which to apply changes.</param>
        /// <param name="entries">List of id-password pairs</param>
        [OperationContract]
        void SyncPasswords(IList<ChangePasswordEntry> entries, IList<Guid> connectionIds);
    }
}
