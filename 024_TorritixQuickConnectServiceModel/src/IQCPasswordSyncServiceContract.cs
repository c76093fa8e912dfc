/*
 * Changes the password of one object entry and reports the outcome as a bool plus an errorMessage
 * out parameter.
 */
using System.ServiceModel;

namespace Torritix.QuickConnect.ServiceModelPublic
{
    [ServiceContract(Namespace = "Torritix.QuickConnect.ServiceModelPublic.IQCPasswordSyncServiceContract", SessionMode = SessionMode.Required)]
    public interface IQCPasswordSyncServiceContract
    {
        [OperationContract]
        bool SetObjectPassword(QCObjectEntry qcObject, string oldPassword, string newPassword, out string errorMessage);

        /// <summary>
        /// Unlike SetObjectPassword, this call takes no old password.
        /// </summary>
        [OperationContract]
        bool ResetObjectPassword(QCObjectEntry qcObject, string newPassword, out string errorMessage);        
    }
}
