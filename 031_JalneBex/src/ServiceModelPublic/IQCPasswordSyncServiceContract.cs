/*
 * Declares a session-based WCF contract to set or reset the password of one object; each call
 * returns a bool and sends an error text back through its out parameter.
 */
using System.ServiceModel;

namespace JalneBex.ServiceModelPublic
{
    [ServiceContract(Namespace = "JalneBex.ServiceModelPublic.IQCPasswordSyncServiceContract",
                     SessionMode = SessionMode.Required)]
    public interface IQCPasswordSyncServiceContract
    {
        [OperationContract]
        bool SetObjectPassword(QCObjectEntry qcObject, string oldPassword, string newPassword, out string errorMessage);
        [OperationContract]
        bool ResetObjectPassword(QCObjectEntry qcObject, string newPassword, out string errorMessage);
    }
}
