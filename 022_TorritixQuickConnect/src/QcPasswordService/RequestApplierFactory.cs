/*
 * Builds a RequestAppliers.RequestApplier for one connection and pairs it with a provider that
 * decides which pending password operations it draws from, either new ones or failed ones. Both
 * methods hand the same connection id to the applier and to its provider.
 */
using DbManagers = Torritix.QuickConnect.QcProjects.DbManagers;
using static Torritix.QuickConnect.QcProjects.DbManagers;
using Torritix.QuickConnect.Server.ServiceEnvironments;
using NLog;
using System;

namespace Torritix.QuickConnect.QcPasswordService
{
    static class RequestApplierFactory
    {
        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        
        public static RequestAppliers.RequestApplier CreateRequestApplierForNewOperation(Guid connectionId)
        {
            return new RequestAppliers.RequestApplier(connectionId, new RequestAppliers.NewPasswordOperationProvider(connectionId));
        }

        /// <summary>
        /// Same shape as the new-operation method; only the provider differs, so switching between
        /// new and failed operations needs no change to the applier itself.
        /// </summary>
        public static RequestAppliers.RequestApplier CreateRequestApplierForFailedOperation(Guid connectionId)
        {
            return new RequestAppliers.RequestApplier(connectionId, new RequestAppliers.FailedPasswordOperationProvider(connectionId));
        }
    }
}
