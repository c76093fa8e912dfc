/*
 * Runs the base applier, then brings local state in line with the target's result object. The
 * typed request gets the name and parent path the target actually produced, the target connector
 * subspace is updated, and the mapping is moved to the new anchor when the unique-id attributes
 * changed. On success with both objects present, merge attribute modifications from the forward
 * request and the back-sync request are saved as merging data keyed by both anchors. Subclasses
 * supply GetRequest, which is called before the base applier runs.
 */
namespace Torritix.QuickConnect.Server.OperationAppliers
{
    using System;
    using Torritix.QuickConnect.Common.QcAttributeConverters;
    using Torritix.QuickConnect.ConnectorSpace;
    using Torritix.QuickConnect.MappingStorage;
    using Torritix.QuickConnect.Server.Calculators;
    using Torritix.QuickConnect.Server.Extensions;
    using Torritix.QuickConnect.ServiceModel.Internal;
    using Torritix.QuickConnect.UnifiedConnectorModel;
    using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

    /// <summary>
    /// Provides base implementation of update operation applier class (i.e. rename, move, deprovision etc).
    /// </summary>
    /// <typeparam name="TRequest">Type of request.</typeparam>
    public abstract class UpdateOperationApplierBase<TRequest> : OperationApplier
        where TRequest : UpdateRequestBase, IModifyAttributesRequest, IMoveRequest, IRenameRequest
    {
        /// <summary>
        /// Original mapping substorage for corresponding linked pair.
        /// </summary>
        protected readonly IMappingSubStorage mappingSubStorage;

        /// <summary>
        /// Original target connector subspace for corresponding linked pair.
        /// </summary>
        protected readonly IConnectorSubSpace targetConnectorSubSpace;

        /// <summary>
        /// The source connection context.
        /// </summary>
        protected readonly ConnectionContext sourceConnectionContext;

        /// <summary>
        /// The target connection context.
        /// </summary>
        protected readonly ConnectionContext targetConnectionContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateOperationApplierBase{TRequest}"/> class.
        /// </summary>
        /// <param name="serviceId">The service id.</param>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="sourceConnectionContext">The source connection context.</param>
        /// <param name="targetConnectionContext">The target connection context.</param>
        /// <param name="mappingSubStorage">The eventual original mapping substorage.</param>
        /// <param name="targetConnectorSubSpace">The eventual original target subspace.</param>
        /// <param name="operationDetailsProvider">details provider for the current operation</param>
        public UpdateOperationApplierBase(Guid serviceId, string serviceName, ConnectionContext sourceConnectionContext, ConnectionContext targetConnectionContext, IMappingSubStorage mappingSubStorage, IConnectorSubSpace targetConnectorSubSpace, IOperationDetailsProvider operationDetailsProvider)
            : base(serviceId, serviceName, operationDetailsProvider, sourceConnectionContext, targetConnectionContext)
        {
            // Kept here as well as in the base helper because anchors are computed from each
            // connection's unique-id attributes.
            this.sourceConnectionContext = sourceConnectionContext;
            this.targetConnectionContext = targetConnectionContext;
            this.mappingSubStorage = mappingSubStorage;
            this.targetConnectorSubSpace = targetConnectorSubSpace;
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
            // Read before the base applier runs. A null request skips both the reconciliation and
            // the forward merge saving.
            TRequest request = this.GetRequest(operation);
            SystemEntry resObject = null;
            var operationResult = base.ApplyOperation(operation, extensionCommandProcessor);
            resObject = operationResult.ResultObject;
            // Reconciliation needs both a result object and a request; a failed operation with a
            // result object still gets here.
            if (resObject != null && request != null)
            {
                bool anchorHasChanged = false;

                // The request is changed to match what the target produced: if the target object
                // was named A and the result is named B, request.Name becomes B.
                if (!string.Equals(resObject.Name, operation.TargetObject.Name))
                {
                    request.Name = resObject.Name;
                }

                if (!string.Equals(resObject.ParentPath, operation.TargetObject.ParentPath))
                {
                    request.ParentPath = resObject.ParentPath;
                }

                // Anchors are built from the target connection's unique-id attributes, so they
                // differ only when one of those attributes changed on the result.
                Guid oldAnchor = AnchorBuilder.CreateAnchor(operation.TargetObject, this.targetConnectionContext.Connection.UniqueIdAttributes);
                Guid newAnchor = AnchorBuilder.CreateAnchor(resObject, this.targetConnectionContext.Connection.UniqueIdAttributes);
                if (newAnchor != oldAnchor)
                {
                    anchorHasChanged = true;
                }

                // update target object according to request
                this.targetConnectorSubSpace.UpdateObject(oldAnchor, newAnchor, resObject);

                // update anchor
                if (anchorHasChanged)
                {
                    // The mapping is looked up under the old target anchor; if none exists, no
                    // mapping is rewritten.
                    MappingData existingMapping = this.mappingSubStorage.GetMappingDataFor(operation.TargetConnectionId, oldAnchor);
                    if (existingMapping != null)
                    {
                        // Only the target connection's anchor is replaced; the source anchor stays
                        // as it was.
                        existingMapping.Anchor[operation.TargetConnectionId] = newAnchor;
                        this.mappingSubStorage.SaveMappingData(existingMapping);
                    }
                }
            }

            // Merge data is saved only on success and only when both objects exist; this holds
            // even when no result object came back.
            if (!operationResult.IsFailed && operation.SourceObject != null && operation.TargetObject != null)
            {
                // Prefers the back-sync result for the source anchor and falls back to the
                // original source object; the target anchor below follows the same rule using
                // ResultObject.
                Guid sourceAnchor = operationResult.BackSyncResultObject != null
                    ? AnchorBuilder.CreateAnchor(operationResult.BackSyncResultObject, this.sourceConnectionContext.Connection.UniqueIdAttributes)
                    : AnchorBuilder.CreateAnchor(operation.SourceObject, this.sourceConnectionContext.Connection.UniqueIdAttributes);

                Guid targetAnchor = operationResult.ResultObject != null
                    ? AnchorBuilder.CreateAnchor(operationResult.ResultObject, this.targetConnectionContext.Connection.UniqueIdAttributes)
                    : AnchorBuilder.CreateAnchor(operation.TargetObject, this.targetConnectionContext.Connection.UniqueIdAttributes);

                if (request != null)
                {
                    foreach (QcAttributeModification modification in request.Attributes)
                    {
                        // Only merge modifications are saved; other attribute modifications in the
                        // request are skipped.
                        if (modification is QcMergeAttributeModification)
                        {
                            var mergeAttr = (QcMergeAttributeModification)modification;
                            var mergeAttributeKey = new MergingDataKey();
                            mergeAttributeKey.Anchor[operation.SourceConnectionId] = sourceAnchor;
                            mergeAttributeKey.Anchor[operation.TargetConnectionId] = targetAnchor;
                            // Forward direction: the modification's SourceAttributeName is keyed
                            // under the source connection and its Name under the target
                            // connection.
                            mergeAttributeKey.AttributeName[operation.SourceConnectionId] = mergeAttr.SourceAttributeName;
                            mergeAttributeKey.AttributeName[operation.TargetConnectionId] = mergeAttr.Name;
                            
                            // The stored value is the modification converted to a string by
                            // QcAttributeConverter.
                            this.mappingSubStorage.SaveMergingData(mergeAttributeKey, new QcMergedAttributeValues(QcAttributeConverter.ConvertToString(mergeAttr)));
                        }
                    }
                }

                if (operation.BackSyncRequest != null)
                {
                    // The back-sync request is read as an update request, and its attributes are
                    // scanned for merge modifications.
                    foreach (QcAttributeModification modification in operation.BackSyncRequest.AsUpdateRequest().Attributes)
                    {
                        if (modification is QcMergeAttributeModification)
                        {
                            var mergeAttr = (QcMergeAttributeModification)modification;
                            var mergeAttributeKey = new MergingDataKey();
                            mergeAttributeKey.Anchor[operation.SourceConnectionId] = sourceAnchor;
                            mergeAttributeKey.Anchor[operation.TargetConnectionId] = targetAnchor;
                            // Back-sync reverses the naming: the modification's Name belongs to
                            // the source connection and its SourceAttributeName to the target,
                            // while the anchors stay the same.
                            mergeAttributeKey.AttributeName[operation.SourceConnectionId] = mergeAttr.Name;
                            mergeAttributeKey.AttributeName[operation.TargetConnectionId] = mergeAttr.SourceAttributeName;

                            this.mappingSubStorage.SaveMergingData(mergeAttributeKey, new QcMergedAttributeValues(QcAttributeConverter.ConvertToString(mergeAttr)));
                        }
                    }
                }
            }

            // The base result is returned unchanged; the steps above only change the request, the
            // subspace and the mapping substorage.
            return operationResult;
        }

        /// <summary>
        /// Gets the request from the operation.
        /// </summary>
        /// <param name="operation">The operation.</param>
        /// <returns>Get operation result of needed type.</returns>
        protected abstract TRequest GetRequest(IOperation operation);
    }
}
