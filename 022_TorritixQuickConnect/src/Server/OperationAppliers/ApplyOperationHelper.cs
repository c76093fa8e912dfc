/*
 * Applies one synchronization operation and reports the outcome as an OperationResult.
 * ApplyOperation runs the forward request as a provision, update or deprovision, then any
 * back-sync request, which reuses the update path with source and target swapped by
 * BackSyncOperationAdapter. Each connector action (create, modify, move, rename, delete) is
 * wrapped in Pre, Override and Post extension handlers from the target connection, and an Override
 * handler, when present, replaces the connector call. After the main entry is written, reference
 * attributes are updated and nested operations are applied recursively through the same helper, so
 * a nested failure becomes the outer result's error.
 */
using System;
using System.Linq;
using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.Server.Calculators;
using Torritix.QuickConnect.Server.Extensions;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.ServerCommon;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.EventLogging;

namespace Torritix.QuickConnect.Server.OperationAppliers
{
    class ApplyOperationHelper
    {
        /// <summary>
        /// Copied, with serviceName, into every OperationResult this helper builds, including the
        /// results of nested operations.
        /// </summary>
        readonly Guid serviceId;
        readonly string serviceName;
        readonly IOperationDetailsProvider operationDetailsProvider;
        /// <summary>
        /// Both contexts stay fixed for the helper's lifetime; back-sync swaps them per call by
        /// argument order rather than by changing these fields.
        /// </summary>
        readonly ConnectionContext sourceConnectionContext;
        readonly ConnectionContext targetConnectionContext;

        public ApplyOperationHelper(Guid serviceId, string serviceName,
                                    IOperationDetailsProvider operationDetailsProvider,
                                    ConnectionContext sourceConnectionContext, ConnectionContext targetConnectionContext)
        {
            this.serviceId = serviceId;
            this.serviceName = serviceName;
            this.operationDetailsProvider = operationDetailsProvider;
            this.sourceConnectionContext = sourceConnectionContext;
            this.targetConnectionContext = targetConnectionContext;
        }

        /// <summary>
        /// Does not let a failure in applying escape: any exception from the forward or back-sync
        /// step is logged and returned as ErrorMessage. Because out arguments write straight into
        /// these locals, an entry created or updated before a later step threw is still reported in
        /// ResultObject. A request type not handled by the switch does no forward work.
        /// </summary>
        public IOperationResult ApplyOperation(IOperation operation, QcExtensionCommandProcessor extensionCommandProcessor)
        {
            SystemEntry resultObject = null;
            SystemEntry backSyncResultObject = null;
            string errorMessage = null;
            try
            {
                // An operation may carry only a back-sync request, in which case the forward step
                // is skipped.
                if (operation.OperationRequest != null)
                {
                    switch (operation.OperationRequest.Type)
                    {
                        case RequestType.Provision:
                            ApplyProvision(operation, operationDetailsProvider, sourceConnectionContext,
                                           targetConnectionContext, extensionCommandProcessor, this, out resultObject);
                            break;
                        case RequestType.Update:
                            ApplyUpdate(operation.OperationRequest.AsUpdateRequest(), operation,
                                        operationDetailsProvider, sourceConnectionContext, targetConnectionContext, this,
                                        extensionCommandProcessor, out resultObject);
                            break;
                        case RequestType.Deprovision:
                            ApplyDeprovision(operation, operationDetailsProvider, sourceConnectionContext,
                                             targetConnectionContext, this, extensionCommandProcessor, out resultObject);
                            break;
                    }
                }
                // Reached only after the forward step succeeded; an exception there jumps to the
                // catch, and back-sync is not attempted.
                if (operation.BackSyncRequest != null)
                {
                    ApplyBackSync(operation, operationDetailsProvider, sourceConnectionContext, targetConnectionContext,
                                  this, extensionCommandProcessor, out backSyncResultObject);
                }
            }
            catch (Exception ex)
            {
                // Logged at debug level only; the caller learns of the failure through
                // ErrorMessage.
                log.DebugException("failed to apply operation", ex);
                errorMessage = Utils.BuildExceptionMessage(ex);
            }

            // OperationTime is local time taken when the result is built, after all work,
            // including nested operations, has finished or failed.
            return new OperationResult()
            {
                Operation = operation,
                OperationTime = DateTime.Now,
                ServiceId = serviceId,
                ServiceName = serviceName,
                ErrorMessage = errorMessage,
                ResultObject = resultObject,
                BackSyncResultObject = backSyncResultObject
            };
        }

        /// <summary>
        /// Order: Pre handlers, then either an Override handler chain or the connector Create, a
        /// null check, Post handlers, reference attributes on the created entry, and finally nested
        /// operations. An Override chain's last value must be a SystemEntry; anything else becomes
        /// null and fails the check.
        /// </summary>
        static void ApplyProvision(IOperation operation, IOperationDetailsProvider operationDetailsProvider,
                                   ConnectionContext sourceConnectionContext,
                                   ConnectionContext targetConnectionContext, QcExtensionCommandProcessor extensionCommandProcessor,
                                   ApplyOperationHelper helper, out SystemEntry result)
        {
            var request = operation.OperationRequest.AsProvisionRequest();

            // Pre handlers run for their side effects only; their output is discarded.
            ApplyHandlersExtensions(HandlingMethods.Create, HandlingMethodsSeq.Pre,
                sourceConnectionContext, targetConnectionContext, operation, extensionCommandProcessor);

            var consumer = new LastValueResultConsumer();
            // True whenever at least one enabled Override handler exists, even if it produced no
            // value, and then Create is not called.
            if (ApplyHandlersExtensions(HandlingMethods.Create, HandlingMethodsSeq.Override,
                sourceConnectionContext, targetConnectionContext, operation, extensionCommandProcessor, consumer))
            {
                result = consumer.Value as SystemEntry;
            }
            else
            {
                // Attributes to read back are chosen by the schema for the requested object type,
                // since there is no target object yet.
                var attrsToLoad = targetConnectionContext.UsedSchemaProvider.GetAttributesToLoad(request.ObjectType);
                result = targetConnectionContext.Connector.Create(operation.OperationRequest, attrsToLoad);
            }

            // Covers both the connector and the Override path, so the steps below always have an
            // entry to attach references to.
            if (result == null)
            {
                throw new ApplicationException("Created SystemEntry was not found");
            }

            ApplyHandlersExtensions(HandlingMethods.Create, HandlingMethodsSeq.Post,
                sourceConnectionContext, targetConnectionContext, operation, extensionCommandProcessor);

            // A new object has no existing values, so its values (the provision calculation gives them
            // as the values that replace the object's) are added, and an empty value set is still
            // passed to the connector, unlike the update path.
            foreach (var refAttrName in request.UpdatedRefAttributes)
            {
                var values = operationDetailsProvider.GetReferenceOperationValues(operation, refAttrName, QcAttributeOperation.Add)
                    .Concat(operationDetailsProvider.GetReferenceOperationValues(operation, refAttrName, QcAttributeOperation.Replace));
                targetConnectionContext.Connector.UpdateObjectReferenceAttributeValues(result, refAttrName, QcAttributeOperation.Add, values);
            }

            // Nested operations run only after the parent entry and its references have been
            // written.
            ProceedNestedOperations(request.NestedOperations, operation, operationDetailsProvider, helper,
                                    extensionCommandProcessor);
        }

        /// <summary>
        /// Delete removes the target entry and reports no result object. Deprovision and Modify
        /// both treat the request as an update of the existing target entry, so references and
        /// nested operations go through the update path. Any other action value throws, which
        /// ApplyOperation reports as an error.
        /// </summary>
        static void ApplyDeprovision(IOperation operation, IOperationDetailsProvider operationDetailsProvider,
                                     ConnectionContext sourceConnectionContext,
                                     ConnectionContext targetConnectionContext, ApplyOperationHelper helper,
                                     QcExtensionCommandProcessor extensionCommandProcessor, out SystemEntry result)
        {
            var request = operation.OperationRequest.AsDeprovisionRequest();

            switch (request.DeprovisionActionType)
            {
                case DeprovisionAction.Delete:
                    // The target object is deleted before any nested operation runs.
                    ApplyDeleteObject(operation.TargetObject, sourceConnectionContext, targetConnectionContext, operation, extensionCommandProcessor);
                    ProceedNestedOperations(request.NestedOperations, operation, operationDetailsProvider, helper,
                                            extensionCommandProcessor);
                    result = null;
                    break;
                case DeprovisionAction.Deprovision:
                case DeprovisionAction.Modify:
                    ApplyUpdate(request, operation, operationDetailsProvider, sourceConnectionContext, targetConnectionContext,
                                helper, extensionCommandProcessor, out result);
                    break;
                default:
                    throw new InvalidOperationException("Unknown DeprovisionAction");
            }
        }

        /// <summary>
        /// Writes changes back toward the source system. The adapter swaps source and target, and
        /// the contexts are passed in swapped order, so the core update reads extension handlers
        /// from the source connection and calls the source connector on the source object.
        /// Reference values still come from the original operation through the back-sync provider
        /// calls, and nested operations are applied with the original operation and the helper's
        /// unswapped contexts.
        /// </summary>
        static void ApplyBackSync(IOperation operation, IOperationDetailsProvider operationDetailsProvider,
                                  ConnectionContext sourceConnectionContext,
                                  ConnectionContext targetConnectionContext, ApplyOperationHelper helper,
                                  QcExtensionCommandProcessor extensionCommandProcessor, out SystemEntry result)
        {
            if (operation.BackSyncRequest == null)
            {
                throw new InvalidOperationException();
            }

            var request = operation.BackSyncRequest.AsUpdateRequest();
            // Uses the core overload, which takes no provider, so reference attributes are handled
            // below with back-sync values rather than forward ones.
            ApplyUpdate(request, new BackSyncOperationAdapter(operation), targetConnectionContext, sourceConnectionContext,
                        extensionCommandProcessor, out result);

            foreach (var refAttrName in request.UpdatedRefAttributes)
            {
                var values = operationDetailsProvider.GetBackSyncReferenceOperationValues(operation, refAttrName,
                                                                                     QcAttributeOperation.Add);
                // If there are values to add they are added; only when the add set is empty are
                // the replace and delete sets applied, so add never runs together with replace or
                // delete for one attribute.
                if (!UpdateReferenceAttribute(sourceConnectionContext.Connector, result, refAttrName,
                                              QcAttributeOperation.Add, values))
                {
                    var valuesToClean = operationDetailsProvider.GetBackSyncReferenceOperationValues(operation, refAttrName,
                                                                                         QcAttributeOperation.Replace);
                    UpdateReferenceAttribute(sourceConnectionContext.Connector, result, refAttrName,
                                             QcAttributeOperation.Replace, valuesToClean);

                    var valuesToRemove = operationDetailsProvider.GetBackSyncReferenceOperationValues(operation, refAttrName,
                                                                                         QcAttributeOperation.Delete);
                    UpdateReferenceAttribute(sourceConnectionContext.Connector, result, refAttrName,
                                             QcAttributeOperation.Delete, valuesToRemove);
                }
            }
            ProceedNestedOperations(request.NestedOperations, operation, operationDetailsProvider, helper,
                                    extensionCommandProcessor);
        }

        /// <summary>
        /// Full update: the core attribute, move and rename steps, then reference attributes on the
        /// resulting entry, then nested operations. The constraint requires an update request that
        /// also carries attributes, a parent path and a name, which is what lets ApplyDeprovision
        /// pass its deprovision request here.
        /// </summary>
        static void ApplyUpdate<TRequest>(TRequest request, IOperation operation, IOperationDetailsProvider operationDetailsProvider,
                                          ConnectionContext sourceConnectionContext,
                                          ConnectionContext targetConnectionContext, ApplyOperationHelper helper,
                                          QcExtensionCommandProcessor extensionCommandProcessor, out SystemEntry result)
            where TRequest : UpdateRequestBase, IModifyAttributesRequest, IMoveRequest, IRenameRequest
        {
            ApplyUpdate(request, operation, sourceConnectionContext, targetConnectionContext, extensionCommandProcessor, out result);

            foreach (var refAttrName in request.UpdatedRefAttributes)
            {
                var values = operationDetailsProvider.GetReferenceOperationValues(operation, refAttrName,
                                                                                     QcAttributeOperation.Add);
                // Same add-else-replace-then-delete rule as back-sync, but written to the target
                // connector using forward reference values.
                if (!UpdateReferenceAttribute(targetConnectionContext.Connector, result, refAttrName,
                                              QcAttributeOperation.Add, values))
                {
                    var valuesToClean = operationDetailsProvider.GetReferenceOperationValues(operation, refAttrName,
                                                                                         QcAttributeOperation.Replace);
                    UpdateReferenceAttribute(targetConnectionContext.Connector, result, refAttrName,
                                             QcAttributeOperation.Replace, valuesToClean);

                    var valuesToRemove = operationDetailsProvider.GetReferenceOperationValues(operation, refAttrName,
                                                                                         QcAttributeOperation.Delete);
                    UpdateReferenceAttribute(targetConnectionContext.Connector, result, refAttrName,
                                             QcAttributeOperation.Delete, valuesToRemove);
                }
            }
            ProceedNestedOperations(request.NestedOperations, operation, operationDetailsProvider, helper,
                                    extensionCommandProcessor);
        }

        /// <summary>
        /// Applies up to three steps in a fixed order: attribute modification when any attributes
        /// are given, a move when ParentPath is set, and a rename when Name is set. Each step
        /// receives the entry returned by the previous one, so a rename acts on the moved entry.
        /// With no attributes, no parent path and no name, no connector call is made and the result
        /// is the unchanged target object.
        /// </summary>
        static void ApplyUpdate<TRequest>(TRequest request, IOperation operation,
                                          ConnectionContext sourceConnectionContext, ConnectionContext targetConnectionContext,
                                          QcExtensionCommandProcessor extensionCommandProcessor, out SystemEntry result)
            where TRequest : UpdateRequestBase, IModifyAttributesRequest, IMoveRequest, IRenameRequest
        {
            // Computed once from the original target object's type and reused for all three steps.
            var attrsToLoad = targetConnectionContext.UsedSchemaProvider.GetAttributesToLoad(operation.TargetObject.ObjectType);
            result = operation.TargetObject;
            if (request.Attributes.Count > 0)
            {
                ApplyHandlersExtensions(HandlingMethods.Modify, HandlingMethodsSeq.Pre,
                    sourceConnectionContext, targetConnectionContext, operation, extensionCommandProcessor);

                var consumer = new LastValueResultConsumer();
                if (ApplyHandlersExtensions(HandlingMethods.Modify, HandlingMethodsSeq.Override,
                    sourceConnectionContext, targetConnectionContext, operation, extensionCommandProcessor, consumer))
                {
                    result = consumer.Value as SystemEntry;
                }
                else
                {
                    // Passes operation.OperationRequest rather than request; for back-sync the
                    // adapter returns the back-sync request there, and for a deprovision it is the
                    // request the deprovision request was taken from.
                    result = targetConnectionContext.Connector.Modify(result, operation.OperationRequest, attrsToLoad);
                }

                // A null from the connector, or an Override value that is not a SystemEntry, stops
                // the update here, before move and rename.
                if (result == null)
                {
                    throw new ApplicationException("Updated SystemEntry was not found");
                }

                ApplyHandlersExtensions(HandlingMethods.Modify, HandlingMethodsSeq.Post,
                    sourceConnectionContext, targetConnectionContext, operation, extensionCommandProcessor);
            }

            // A null or empty ParentPath means no move.
            if (!String.IsNullOrEmpty(request.ParentPath))
            {
                ApplyHandlersExtensions(HandlingMethods.Move, HandlingMethodsSeq.Pre,
                    sourceConnectionContext, targetConnectionContext, operation, extensionCommandProcessor);

                var consumer = new LastValueResultConsumer();
                if (ApplyHandlersExtensions(HandlingMethods.Move, HandlingMethodsSeq.Override,
                    sourceConnectionContext, targetConnectionContext, operation, extensionCommandProcessor, consumer))
                {
                    result = consumer.Value as SystemEntry;
                }
                else
                {
                    result = targetConnectionContext.Connector.Move(result, request, attrsToLoad);
                }

                if (result == null)
                {
                    throw new ApplicationException("Moved SystemEntry was not found");
                }

                ApplyHandlersExtensions(HandlingMethods.Move, HandlingMethodsSeq.Post,
                    sourceConnectionContext, targetConnectionContext, operation, extensionCommandProcessor);
            }

            // A null or empty Name means no rename.
            if (!String.IsNullOrEmpty(request.Name))
            {
                ApplyHandlersExtensions(HandlingMethods.Rename, HandlingMethodsSeq.Pre,
                    sourceConnectionContext, targetConnectionContext, operation, extensionCommandProcessor);

                var consumer = new LastValueResultConsumer();
                if (ApplyHandlersExtensions(HandlingMethods.Rename, HandlingMethodsSeq.Override,
                    sourceConnectionContext, targetConnectionContext, operation, extensionCommandProcessor, consumer))
                {
                    result = consumer.Value as SystemEntry;
                }
                else
                {
                    result = targetConnectionContext.Connector.Rename(result, request, attrsToLoad);
                }

                if (result == null)
                {
                    throw new ApplicationException("Renamed SystemEntry was not found");
                }

                ApplyHandlersExtensions(HandlingMethods.Rename, HandlingMethodsSeq.Post,
                    sourceConnectionContext, targetConnectionContext, operation, extensionCommandProcessor);
            }
        }

        /// <summary>
        /// Runs every enabled handler on the target connection that matches the method and sequence
        /// as one pipe and discards its output. Returns true when at least one such handler was
        /// executed, not whether it succeeded; callers use that to decide whether to skip the
        /// built-in connector action. Exceptions from the pipe are not caught here.
        /// </summary>
        static bool ApplyHandlersExtensions(HandlingMethods handlingMethod, HandlingMethodsSeq handlingMethodSeq,
            ConnectionContext sourceConnectionContext, ConnectionContext targetConnectionContext,
            IOperation operation, QcExtensionCommandProcessor extensionCommandProcessor)
        {
            // Handlers always come from the target context's connection, which for back-sync is
            // the source connection because the contexts arrive swapped.
            var commands = targetConnectionContext.Connection.ExtensionHandlers
                .Where(h => h.HandlingMethod == handlingMethod && h.HandlingMethodSeq == handlingMethodSeq && h.IsEnabled)
                .Select(h => h.ExtensionCommand).ToArray();
            if (commands.Length > 0)
            {
                var consumer = new QcExtensionResultConsumer();
                extensionCommandProcessor.GetPipe(commands)
                    .Execute(new WellKnownExtensionVars(new OperationExtensionVars(operation, sourceConnectionContext, targetConnectionContext)),
                            consumer);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Same selection and execution as the overload above, but the caller's consumer collects
        /// the pipe output, which is how an Override handler's value becomes the step's result.
        /// </summary>
        static bool ApplyHandlersExtensions(HandlingMethods handlingMethod, HandlingMethodsSeq handlingMethodSeq,
            ConnectionContext sourceConnectionContext, ConnectionContext targetConnectionContext,
            IOperation operation, QcExtensionCommandProcessor extensionCommandProcessor, QcExtensionResultConsumer resultConsumer)
        {
            var commands = targetConnectionContext.Connection.ExtensionHandlers
                .Where(h => h.HandlingMethod == handlingMethod && h.HandlingMethodSeq == handlingMethodSeq && h.IsEnabled)
                .Select(h => h.ExtensionCommand).ToArray();
            if (commands.Length > 0)
            {
                extensionCommandProcessor.GetPipe(commands)
                    .Execute(new WellKnownExtensionVars(new OperationExtensionVars(operation, sourceConnectionContext, targetConnectionContext)),
                            resultConsumer);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sends the values to the connector only when the sequence has at least one element, and
        /// returns whether it did. Callers use a false result for the add set to decide that
        /// replace and delete must be applied instead, and an empty set sends nothing.
        /// </summary>
        static bool UpdateReferenceAttribute(IQcConnectorConnection targetConnector, SystemEntry rootEntry,
                                             string refAttrName, QcAttributeOperation operation,
                                             System.Collections.Generic.IEnumerable<SystemEntry> values)
        {
            // The wrapper is disposed when the block ends, after the connector call has returned.
            using (var valuesEnum = new EmptyCheckEnumerable<SystemEntry>(values))
            {
                if (!valuesEnum.IsEmpty)
                {
                    targetConnector.UpdateObjectReferenceAttributeValues(rootEntry, refAttrName,
                                                                              operation, valuesEnum);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same Pre, Override-or-connector, Post pattern as the other steps, but there is no result
        /// entry to check, so an Override chain only has to exist to suppress the connector Delete.
        /// </summary>
        static void ApplyDeleteObject(SystemEntry objectToDelete,
            ConnectionContext sourceConnectionContext, ConnectionContext targetConnectionContext, 
            IOperation operation, QcExtensionCommandProcessor extensionCommandProcessor)
        {
            ApplyHandlersExtensions(HandlingMethods.Delete, HandlingMethodsSeq.Pre,
                sourceConnectionContext, targetConnectionContext, operation, extensionCommandProcessor);
            if (!ApplyHandlersExtensions(HandlingMethods.Delete, HandlingMethodsSeq.Override,
                sourceConnectionContext, targetConnectionContext, operation, extensionCommandProcessor))
            {
                targetConnectionContext.Connector.Delete(objectToDelete);
            }
            ApplyHandlersExtensions(HandlingMethods.Delete, HandlingMethodsSeq.Post,
                sourceConnectionContext, targetConnectionContext, operation, extensionCommandProcessor);
        }

        /// <summary>
        /// Applies each nested operation through the full ApplyOperation path, so nested operations
        /// can have their own back-sync and nested operations. Processing stops at the first failed
        /// one by throwing its error message; the enclosing ApplyOperation catches it and reports
        /// it as the parent's error, and nothing already applied is undone here.
        /// </summary>
        static void ProceedNestedOperations(System.Collections.Generic.IList<NestedOperationsDescriptor> nestedOperations,
                                            IOperation rootOp,
                                            IOperationDetailsProvider operationDetailsProvider, ApplyOperationHelper helper,
                                            QcExtensionCommandProcessor extensionCommandProcessor)
        {
            foreach (var nestedOperationsDescriptor in nestedOperations)
            {
                // The descriptor's Cookie is handed back to the provider to look up the concrete
                // operations under this parent.
                var ops = operationDetailsProvider.GetNestedOperations(rootOp, nestedOperationsDescriptor.Cookie);
                foreach (var nestedOp in ops)
                {
                    var processResult = helper.ApplyOperation(nestedOp, extensionCommandProcessor);
                    if (processResult.IsFailed)
                    {
                        throw new ApplicationException(processResult.ErrorMessage);
                    }
                }
            }
        }

        /// <summary>
        /// Shared NLog logger, used by ApplyOperation to record failures.
        /// </summary>
        static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Presents an operation in the reverse direction: source and target ids and objects trade
        /// places, and the back-sync request becomes the main request. Type is always reported as
        /// Updating, since back-sync only runs the update path.
        /// </summary>
        class BackSyncOperationAdapter : IOperation
        {
            readonly IOperation innerOperation;

            public BackSyncOperationAdapter(IOperation operation)
            {
                innerOperation = operation;
            }

            #region Implementation of IOperation

            public OperationType Type
            {
                get { return OperationType.Updating; }
            }

            public Guid SourceConnectionId
            {
                get { return innerOperation.TargetConnectionId; }
            }     

            public SystemEntry SourceObject
            {
                get { return innerOperation.TargetObject; }
            }

            public Guid TargetConnectionId
            {
                get { return innerOperation.SourceConnectionId; }
            }

            public SystemEntry TargetObject
            {
                get { return innerOperation.SourceObject; }
            }

            /// <summary>
            /// Swapping the requests makes OperationRequest, as read by the core update's connector
            /// Modify call, return the back-sync request.
            /// </summary>
            public Request OperationRequest
            {
                get { return innerOperation.BackSyncRequest; }
            }

            public Request BackSyncRequest
            {
                get { return innerOperation.OperationRequest; }
            }

            #endregion
        }
    }
}
