/*
 * Sets or resets an object's password. Both methods report success as a bool and give failure text
 * through errorMessage, and only setting needs the old password.
 */
using Torritix.QuickConnect.ServiceModelPublic;

namespace Torritix.QuickConnect.Server.PasswordSync
{
    public interface IQCPasswordSyncManager
    {
        bool SetObjectPassword(QCObjectEntry qcObject,
                               string oldPassword,
                               string newPassword,
                               out string errorMessage);

        bool ResetObjectPassword(QCObjectEntry qcObject,
                                 string newPassword,
                                 out string errorMessage);
    }
}
