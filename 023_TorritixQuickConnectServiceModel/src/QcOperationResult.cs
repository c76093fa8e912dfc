/*
 * Public read-only view of one operation result: when it ran, on which service, and whether it
 * failed. Values are forwarded from the wrapped internal result on each read.
 */
using System;
using Torritix.QuickConnect.ServiceModel.Internal;
using Microsoft.Win32;

namespace Torritix.QuickConnect.ServiceModel
{
    public class QcOperationResult
    {
        private readonly Internal.IOperationResult internalOperationResult;

        internal QcOperationResult(IOperationResult operationResult)
        {
            internalOperationResult = operationResult;
        }

        /// <summary>
        /// A new wrapper is built on every read, so two reads return different objects. A null or
        /// unhandled operation gives null.
        /// </summary>
        public QcOperation Operation
        {
            get { return QcOperationFactory.CreateOperation(internalOperationResult.Operation); }
        }

        public DateTime OperationTime
        {
            get { return internalOperationResult.OperationTime; }
        }

        public Guid QcServiceId
        {
            get { return internalOperationResult.ServiceId; }
        }

        public string QcServiceName
        {
            get { return internalOperationResult.ServiceName; }
        }

        public bool IsFailed
        {
            get { return internalOperationResult.IsFailed; }
        }

        public string ErrorMessage
        {
            get { return internalOperationResult.ErrorMessage; }
        }

        internal IOperationResult InternalOperationResult
        {
            get { return internalOperationResult; }
        }

        /// <summary>
        /// Casts the result object itself, not its Operation. The value is set only when the result
        /// is a SyncHistoryOperation and is null otherwise.
        /// </summary>
        internal long? ResultId
        {
            get
            {
                var operation = InternalOperationResult as SyncHistoryOperation;
                if (operation != null)
                {
                    return operation.Id;
                }

                return null;
            }
        }
    }
}
