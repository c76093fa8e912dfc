using System.ServiceModel;
using NLog;
using Torritix.QuickConnect.ServiceModelPublic;

namespace Torritix.QuickConnect.Server
{
    /// <summary>
    /// The management-shell password service: sets or resets the password of an object found
    /// through the objects reader, through the password sync manager.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Single)]
    internal class QCPasswordSyncService : IQCPasswordSyncServiceContract
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public bool SetObjectPassword(QCObjectEntry qcObject, string oldPassword, string newPassword, out string errorMessage)
        {
            log.Debug("SetObjectPassword()");
            return Managers.QCPasswordSyncManager.SetObjectPassword(qcObject, oldPassword, newPassword, out errorMessage);
        }

        public bool ResetObjectPassword(QCObjectEntry qcObject, string newPassword, out string errorMessage)
        {
            log.Debug("ResetObjectPassword()");
            return Managers.QCPasswordSyncManager.ResetObjectPassword(qcObject, newPassword, out errorMessage);
        }
    }
}
