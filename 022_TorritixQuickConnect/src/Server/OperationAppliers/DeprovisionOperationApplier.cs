namespace Torritix.QuickConnect.Server.OperationAppliers
{
    using System;

    using Torritix.QuickConnect.ConnectorSpace;
    using Torritix.QuickConnect.MappingStorage;
    using Torritix.QuickConnect.Server.Calculators;
    using Torritix.QuickConnect.Server.Extensions;
    using Torritix.QuickConnect.ServiceModel;
    using Torritix.QuickConnect.ServiceModel.Internal;
    using Torritix.QuickConnect.UnifiedConnectorModel;

    /// <summary>
    /// Defines the Deprovision Operation Applier.
    /// </summary>
    public class DeprovisionOperationApplier : UpdateOperationApplierBase<DeprovisionRequest>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeprovisionOperationApplier" /> class.
        /// </summary>
        /// <param name="serviceId">The service id.</param>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="sourceConnectionContext">The source connection context.</param>
        /// <param name="targetConnectionContext">The target connection context.</param>
        /// <param name="mappingSubStorage">The eventual original mapping substorage.</param>
        /// <param name="targetConnectorSubSpace">The eventual original target subspace.</param>
        /// <param name="operationDetailsProvider">details provider for the current operation</param>
        public DeprovisionOperationApplier(Guid serviceId, string serviceName, ConnectionContext sourceConnectionContext, ConnectionContext targetConnectionContext, IMappingSubStorage mappingSubStorage, IConnectorSubSpace targetConnectorSubSpace, IOperationDetailsProvider operationDetailsProvider)
            : base(serviceId, serviceName, sourceConnectionContext, targetConnectionContext, mappingSubStorage, targetConnectorSubSpace, operationDetailsProvider)
        {
        }

        /// <summary>
        /// Applies the operation.
        /// </summary>
        /// <param name="operation">The operation.</param>
        /// <param name="extensionCommandProcessor">The extension command processor.</param>
        /// <returns>
        /// Operation result.
        /// </returns>
        public override IOperationResult ApplyOperation(IOperation operation, QcExtensionCommandProcessor extensionCommandProcessor)
        {
            // The request is read before the base call so the unlink check below uses the
            // operation's own request.
            DeprovisionRequest request = this.GetRequest(operation);
            IOperationResult operationResult = base.ApplyOperation(operation, extensionCommandProcessor);

            // remove unlinked object from the target connector space, once the target applied it
            if (!operationResult.IsFailed && request != null && request.DeprovisionActionType == DeprovisionAction.Delete)
            {
                // The anchor comes from the operation's target object, not from the apply result.
                this.targetConnectorSubSpace.RemoveObject(AnchorBuilder.CreateAnchor(operation.TargetObject, this.targetConnectionContext.Connection.UniqueIdAttributes));
            }

            return operationResult;
        }

        /// <summary>
        /// Gets the request from the operation.
        /// </summary>
        /// <param name="operation">The operation.</param>
        /// <returns>Get operation result of needed type.</returns>
        protected override DeprovisionRequest GetRequest(IOperation operation)
        {
            // A missing request gives null, which makes the base class skip the request-based
            // updates.
            if (operation.OperationRequest == null)
            {
                return null;
            }

            return operation.OperationRequest.AsDeprovisionRequest();
        }
    }
}
