/*
 * Gives a request applier the new, not yet attempted password operations for one target
 * connection. It mirrors the failed-operation provider but calls the new-operation lookups of
 * DbManagers.PasswordStorageManager.
 */
using System;
using DbManagers = Torritix.QuickConnect.QcProjects.DbManagers;
using static Torritix.QuickConnect.QcProjects.DbManagers;
using Torritix.QuickConnect.Server.ServiceEnvironments;
using Torritix.QuickConnect.QcProjects.QcPasswordService;

namespace Torritix.QuickConnect.QcPasswordService.RequestAppliers
{
    class NewPasswordOperationProvider : IPasswordOperationProvider
    {
        /// <summary>
        /// Fixed at construction, so one provider instance serves exactly one connection.
        /// </summary>
        private Guid connectionId;

        public NewPasswordOperationProvider(Guid connectionId)
        {
            this.connectionId = connectionId;
        }

        public IOperationProcessor GetPendingOperationProcessor()
        {
            // The service id from ServiceEnvironment.Instance is read at call time and sent with
            // the connection id.
            return DbManagers.PasswordStorageManager.GetPendingNewOperationForTargetConnectionProcessor(connectionId, ServiceEnvironment.Instance.ServiceId);
        }

        /// <summary>
        /// Each read makes a fresh storage call, so two reads can differ if operations are added or
        /// handled in between.
        /// </summary>
        public Int64 PendingOperationsCount
        {
            get
            {
                return DbManagers.PasswordStorageManager.GetNewOperationsForTargetConnectionCount(connectionId);
            }
        }
    }
}
