/*
 * Specializes UpdateOperationApplierBase for operations carrying an UpdateRequest. The constructor
 * passes every dependency straight to the base class and keeps no state of its own. The single
 * override turns an operation's generic request into the typed UpdateRequest.
 */
using System;

using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.ConnectorSpace;
using Torritix.QuickConnect.MappingStorage;
using Torritix.QuickConnect.Server.Calculators;

namespace Torritix.QuickConnect.Server.OperationAppliers
{
    public class UpdateOperationApplier : UpdateOperationApplierBase<UpdateRequest>{
        public UpdateOperationApplier(System.Guid serviceId
            , string serviceName
            , ConnectionContext sourceConnectionContext
            , ConnectionContext targetConnectionContext
            , IMappingSubStorage mappingSubStorage
            , IConnectorSubSpace targetConnectorSubSpace
            , IOperationDetailsProvider operationDetailsProvider):
            base(serviceId
                , serviceName
                , sourceConnectionContext
                , targetConnectionContext
                , mappingSubStorage
                , targetConnectorSubSpace
                , operationDetailsProvider){ }

        #region Overrides of OperationApplierBase<UpdateRequest>
        /// <summary>
        /// Checks for a missing request first so AsUpdateRequest is never called on null. In that
        /// case null is returned to the base class rather than an exception being thrown.
        /// </summary>
        protected override UpdateRequest GetRequest(IOperation operation){
            if (operation.OperationRequest == null)
                return null;

            return operation.OperationRequest.AsUpdateRequest();
        }
        #endregion
    }

}
