/*
 * Builds public wrappers from internal operation and result objects. Every method returns null for
 * a null input rather than throwing. Operations are dispatched by type to the matching subclass.
 */
using System;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{    
    internal static class QcOperationFactory
    {        
        public static QcOperation CreateOperation(IOperation internalOperation)
        {
            if (internalOperation == null)
            {
                return null;
            }

            // An OperationType without a case here yields null. Each subclass constructor
            // re-checks the type, so a case must pair each type with its own class.
            switch (internalOperation.Type)
            {
                case OperationType.Provisioning:
                    return new QcProvisionOperation(internalOperation);

                case OperationType.Updating:
                    return new QcUpdateOperation(internalOperation);

                case OperationType.Deprovisioning:
                    return new QcDeprovisionOperation(internalOperation);

                case OperationType.PasswordSynchronization:
                    return new QcPasswordSyncOperation(internalOperation);
            }

            return null;
        }
        
        public static QcOperationResult CreateOperationResult(IOperationResult internalOperationResult)
        {
            if (internalOperationResult == null)
            {
                return null;
            }
            return new QcOperationResult(internalOperationResult);
        }

        public static QcMappedObjectsPair CreateMappedObjectsPair(IMappingOperation mappingOperation)
        {
            if (mappingOperation == null)
            {
                return null;
            }
            return new QcMappedObjectsPair(mappingOperation);
        }

        /// <summary>
        /// Unwraps the result and wraps only its Operation. A null result or a null Operation both
        /// give null.
        /// </summary>
        public static QcMappedObjectsPair CreateMappedObjectsPair(IMappingOperationResult mappingOperationResult)
        {
            if (mappingOperationResult == null || mappingOperationResult.Operation == null)
            {
                return null;
            }
            return new QcMappedObjectsPair(mappingOperationResult.Operation);
        }

        /// <summary>
        /// Requires a non-null Operation even though the whole result is wrapped, so a result
        /// without an operation gives null rather than a wrapper.
        /// </summary>
        public static QcMappingOperationResult CreateMappingOperationResult(IMappingOperationResult mappingOperationResult)
        {
            if (mappingOperationResult == null || mappingOperationResult.Operation == null)
            {
                return null;
            }
            return new QcMappingOperationResult(mappingOperationResult);
        }
    }
}
