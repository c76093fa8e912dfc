/*
 * Rolls back a recorded mapping or unmapping operation. It checks the operation result, then sends
 * it over a newly built QcRollback client that is disposed after the single call.
 */
using System;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Roolback functions provider.
    /// </summary>
    public class QcRollbackManager : IQcRollbackManager
    {
        /// <summary>
        /// Kept so that a new client can be built on every Rollback call.
        /// </summary>
        private readonly QcServiceConnectionParameters connectionParameters;

        internal QcRollbackManager(QcServiceConnectionParameters parameters)
        {
            connectionParameters = parameters;
        }

        #region IQcRollbackManager Members

        /// <summary>
        /// Makes roolback of the mapping/unmapping operation, specified by operationResult argument. 
        /// </summary>
        /// <param name="operationResult">Mapping operation to roolback.</param>
        public void Rollback(QcOperationResult operationResult)
        {
            if (operationResult == null)
            {
                throw new ArgumentNullException("operationResult");
            }

            // Only a SyncHistoryOperation can be rolled back. Any other internal result type
            // throws InvalidOperationException, and a failed operation throws ArgumentException,
            // both before any connection is made.
            var syncHistoryOperation = operationResult.InternalOperationResult as SyncHistoryOperation;
            if(syncHistoryOperation == null)
            {
                throw new InvalidOperationException("operationResult");
            }
            if (syncHistoryOperation.IsFailed)
            {
                throw new ArgumentException("Could not roll back the failed operation.", "operationResult");
            }
            // The using block disposes the client after the call, even if Rollback throws.
            using (var client = CreateQcRollbackClient())
            {
                client.Rollback(syncHistoryOperation);
            }
        }

        #endregion

        #region Private methods

        private QcRollbackClient CreateQcRollbackClient()
        {
            QcServiceConnectionParameters qcConnectionParameters = connectionParameters;

            var commProvider = new QcCommunicationProvider(qcConnectionParameters);
            var commManager = commProvider.GetCommunicationManager();
            var binding = commManager.CreateBinding();
            var endpointAddress = commManager.CreateEndpointAddress("QcRollback",
                                                                    "Torritix.QuickConnect.Server");

            return new QcRollbackClient(binding, endpointAddress);
        }

        #endregion

    }
}
