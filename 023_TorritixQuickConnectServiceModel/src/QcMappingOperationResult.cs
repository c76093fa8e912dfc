using System;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Represents a mapping operation result.
    /// </summary>
    public class QcMappingOperationResult
    {
        private readonly IMappingOperationResult internalOperationResult;

        internal QcMappingOperationResult(IMappingOperationResult operationResult)
        {
            internalOperationResult = operationResult;
        }

        /// <summary>
        /// Gets a mapping operation.
        /// </summary>
        public QcMappedObjectsPair Operation
        {
            // A new pair object is built on every read, so two reads do not return the same
            // instance.
            get { return QcOperationFactory.CreateMappedObjectsPair(internalOperationResult.Operation); }
        }

        /// <summary>
        /// Gets the operation time.
        /// </summary>
        public DateTime OperationTime
        {
            get { return internalOperationResult.OperationTime; }
        }

        /// <summary>
        /// Gets the QC Service identifier that performed the operation.
        /// </summary>
        public Guid QcServiceId
        {
            get { return internalOperationResult.ServiceId; }
        }

        /// <summary>
        /// Gets the QC Service name that performed the operation.
        /// </summary>
        public string QcServiceName
        {
            get { return internalOperationResult.ServiceName; }
        }

        /// <summary>
        /// Gets a boolean value indicating if the operation is failed.
        /// </summary>
        public bool IsFailed
        {
            get { return internalOperationResult.IsFailed; }
        }

        /// <summary>
        /// Gets the error message for the operation if any.
        /// </summary>
        public string ErrorMessage
        {
            get { return internalOperationResult.ErrorMessage; }
        }

        /// <summary>
        /// Gets the internal operation result object.
        /// </summary>
        internal IMappingOperationResult InternalOperationResult
        {
            get { return internalOperationResult; }
        }

        /// <summary>
        /// Null when the inner result is not a history mapping operation; the id exists only for
        /// operations stored in history.
        /// </summary>
        internal long? ResultId
        {
            get
            {
                var syncHistoryOperation = InternalOperationResult as SyncHistoryMappingOperation;
                return ((syncHistoryOperation != null) ? syncHistoryOperation.Id : null);
            }
        }
    }
}
