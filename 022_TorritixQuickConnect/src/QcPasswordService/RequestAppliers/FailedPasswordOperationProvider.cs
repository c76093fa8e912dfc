/*
 * Gives a request applier the failed password operations for one target connection, looking each
 * one up through DbManagers.PasswordStorageManager.
 */
using System;
using DbManagers = Torritix.QuickConnect.QcProjects.DbManagers;
using static Torritix.QuickConnect.QcProjects.DbManagers;
using Torritix.QuickConnect.Server.ServiceEnvironments;
using Torritix.QuickConnect.QcProjects.QcPasswordService;

namespace Torritix.QuickConnect.QcPasswordService.RequestAppliers
{
    class FailedPasswordOperationProvider : IPasswordOperationProvider
    {
        /// <summary>
        /// Set once in the constructor; both lookups below filter on this connection.
        /// </summary>
        private Guid connectionId;

        public FailedPasswordOperationProvider(Guid connectionId)
        {
            this.connectionId = connectionId;
        }
         
        /// <summary>
        /// Passes ServiceEnvironment.Instance.ServiceId along with the connection, so the lookup
        /// also depends on the current service, and that value is read again on every call.
        /// </summary>
        public IOperationProcessor GetPendingOperationProcessor()
        {
            return DbManagers.PasswordStorageManager.GetPendingFailedOperationForTargetConnectionProcessor(connectionId, ServiceEnvironment.Instance.ServiceId);
        }

        /// <summary>
        /// Queried from storage on each read rather than cached, and unlike the processor lookup it
        /// takes only the connection id, not the service id.
        /// </summary>
        public Int64 PendingOperationsCount
        {
            get { return DbManagers.PasswordStorageManager.GetFailedOperationsForTargetConnectionCount(connectionId); }
        }
    }
}
