namespace Torritix.QuickConnect.Server
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using Torritix.QuickConnect.ConfigurationManagers;
    using Torritix.QuickConnect.Server.Calculators;
    using Torritix.QuickConnect.Server.Execution;
    using Torritix.QuickConnect.Server.Extensions;
    using static Torritix.QuickConnect.Server.Managers;
    using Torritix.QuickConnect.Server.OperationAppliers;
    using Torritix.QuickConnect.Server.QC53Compatibility;
    using Torritix.QuickConnect.Server.ServiceEnvironments;
    using Torritix.QuickConnect.Server.SingleObjectOperations;

    using QcProjects = Torritix.QuickConnect.QcProjects.DbManagers;
    using ServiceModel = Torritix.QuickConnect.ServiceModel;
    using UnifiedModel = Torritix.QuickConnect.UnifiedConnectorModel;

    /// <summary>
    /// Provides rollback operation implementation.
    /// </summary>
    [System.ServiceModel.ServiceBehavior(IncludeExceptionDetailInFaults = true, InstanceContextMode = System.ServiceModel.InstanceContextMode.PerSession, ConcurrencyMode = System.ServiceModel.ConcurrencyMode.Single)]
    internal class QcRollback : ServiceModel.Internal.IQcRollback
#if QC53_CONTRACTS
        , JalneBex.ServiceModel.IQcRollback
#endif
    {
        /// <summary>
        /// Encapsulates the used attributes caching logic.
        /// </summary>
        private class UsedSchemaProvider : Torritix.QuickConnect.Server.Calculators.IUsedAttributesProvider, ServiceModel.Internal.ISchemaProvider
        {
            /// Underlying used attributes cache
            private readonly UsedAttributesCache usedAttributesCache;

            /// Connection configuration to load the attributes for
            private readonly ServiceModel.Internal.Connection connection;

            /// Connector configuration to load the attributes for
            private readonly ServiceModel.QcConnectorInfo connectorConfig;

            /// <summary>
            /// Initializes a new instance of the <see cref="UsedSchemaProvider"/> class.
            /// </summary>
            /// <param name="usedAttributesCache">The used attributes cache.</param>
            /// <param name="connection">The connection.</param>
            /// <param name="connectorConfig">Connection context.</param>
            public UsedSchemaProvider(UsedAttributesCache usedAttributesCache, ServiceModel.Internal.Connection connection, ServiceModel.QcConnectorInfo connectorConfig)
            {
                this.usedAttributesCache = usedAttributesCache;
                this.connection = connection;
                this.connectorConfig = connectorConfig;
            }

            /// <summary>
            /// Returns the used attributes schema, which includes internal attributes (i.e. filter attributes).
            /// </summary>
            /// <param name="objectType">Type of object to get schema for</param>
            /// <returns>List of attribute names</returns>
            public ServiceModel.Internal.AttributeSchemaCollection GetAttributes(string objectType)
            {
                // Includes internal attributes such as filter attributes, unlike
                // GetAttributesToLoad.
                return this.usedAttributesCache.GetUsedAttributes(objectType, this.connection, this.connectorConfig).UsedAttributesSchema;
            }

            /// <summary>
            /// Returns the list of attribute names, which is exposed to the schema.
            /// </summary>
            /// <param name="objectType">Type of object to</param>
            /// <returns>List of attribute names</returns>
            public UnifiedModel.QcAttributeNameCollection GetAttributesToLoad(string objectType)
            {
                // Only the attributes meant for import, which is narrower than the full schema
                // above.
                return this.usedAttributesCache.GetUsedAttributes(objectType, this.connection, this.connectorConfig).AttributesForImport;
            }
        }

        /// <summary>
        /// Perform rollback of sync operation.
        /// </summary>
        /// <param name="operation">The operation to be rolled back</param>
        public void Rollback(ServiceModel.Internal.SyncHistoryOperation operation)
        {
            // Only update, delete and provision operations can be undone; any other type is
            // rejected further down.
            if (operation.Type == ServiceModel.Internal.OperationType.Updating ||
                operation.Type == ServiceModel.Internal.OperationType.Deprovisioning ||
                operation.Type == ServiceModel.Internal.OperationType.Provisioning)
            {
                // The pool owns the connector connections for this call and releases them when it
                // is disposed. The connectors obtained from it must not be used after this block
                // ends.
                using (var connectionPool = new ConnectedConnectorsCache(Providers.QcConnectorConnectionProvider))
                {
                    // This value is not used further on; the stored result object is passed on
                    // directly below.
                    var resultObject = operation.TargetObject ?? operation.ResultObject;

                    // Get the source and target connections
                    var sourceConnection = ConfigManagers.ConnectionConfigManager.GetConnectionById(operation.SourceConnectionId);
                    if (sourceConnection == null)
                    {
                        throw new ServerCommon.Exceptions.QcServiceException(ServerCommon.Properties.ErrorStrings.CanNotObtainSourceConnection);
                    }

                    var targetConnection = ConfigManagers.ConnectionConfigManager.GetConnectionById(operation.TargetConnectionId);
                    if (targetConnection == null)
                    {
                        throw new ServerCommon.Exceptions.QcServiceException(ServerCommon.Properties.ErrorStrings.CanNotObtainTargetConnection);
                    }

                    var sourceConnectorConfig = Providers.LocalConnectorProvider.GetConnectorInfoById(sourceConnection.ConnectorId);
                    if (sourceConnectorConfig == null)
                    {
                        throw new ServerCommon.Exceptions.QcServiceException(String.Format("Connector with id '{0}' is not found.", sourceConnection.ConnectorId));
                    }

                    var targetConnectorConfig = Providers.LocalConnectorProvider.GetConnectorInfoById(targetConnection.ConnectorId);
                    if (targetConnectorConfig == null)
                    {
                        throw new ServerCommon.Exceptions.QcServiceException(String.Format("Connector with id '{0}' is not found.", targetConnection.ConnectorId));
                    }

                    var sourceConnector = connectionPool.GetConnector(sourceConnection, sourceConnectorConfig);
                    var targetConnector = connectionPool.GetConnector(targetConnection, targetConnectorConfig);

                    // A used-attributes cache is built for this single call from the current
                    // configuration, so the rollback uses the schema that applies now.
                    var usedAttributesCache = new UsedAttributesCache(
                        ConfigManagers.WorkflowConfigManager.EnumerateWorkflows(),
                        ConfigManagers.ConnectionConfigManager.EnumerateConnections(),
                        ConfigManagers.LinkedConnectionsPairConfigManager.EnumerateLinkedConnectionsPairs(),
                        PasswordConfigurationManager.ReadPasswordSynchRules(),
                        connectionPool);

                    // The true argument is passed to both lookups; its meaning is defined by
                    // ConnectorSpaceManager.
                    var targetConnectionSpace = QcProjects.ConnectorSpaceManager.GetConnectorSpace(operation.TargetConnectionId, true);
                    var sourceConnectionSpace = QcProjects.ConnectorSpaceManager.GetConnectorSpace(operation.SourceConnectionId, true);

                    var sourceConnectionCache = new ConnectionCache(sourceConnectionSpace);
                    var targetConnectionCache = new ConnectionCache(targetConnectionSpace);

                    var sourceConnectionContext = new ConnectionContext(
                        sourceConnection,
                        sourceConnectorConfig,
                        sourceConnector,
                        new UsedSchemaProvider(usedAttributesCache, sourceConnection, sourceConnectorConfig),
                        sourceConnectionCache);

                    var targetConnectionContext = new ConnectionContext(
                        targetConnection,
                        targetConnectorConfig,
                        targetConnector,
                        new UsedSchemaProvider(usedAttributesCache, targetConnection, targetConnectorConfig),
                        targetConnectionCache);

                    var operationDetailsProvider = new SingleObjectOperationDetailsProvider();
                    var operationApplier = this.CreateOperationApplier(
                        sourceConnectionContext,
                        targetConnectionContext,
                        operationDetailsProvider);

                    using (var extensionProcessor = new QcExtensionCommandProcessor())
                    {
                        var result = operationApplier.ApplyOperation(
                            this.CreateRollbackOperation(operation, sourceConnector, targetConnector, operation.ResultObject),
                            extensionProcessor);

                        // The outcome is saved to history before a failure is raised, so failed
                        // rollbacks are recorded as well.
                        Managers.SyncHistoryManager.SaveOperationResult(result, operationDetailsProvider);

                        if (result.IsFailed)
                        {
                            // A failure is reported as an exception so that the service caller
                            // sees the error message.
                            throw new ApplicationException(result.ErrorMessage);
                        }
                    }
                }
            }
            else
            {
                throw new InvalidOperationException("The requested operation is not supported.");
            }
        }

        /// <summary>
        /// Creates <see cref="ApplyOperationHelper"/> instance.
        /// </summary>
        /// <param name="sourceConnectionContext">The source connection context.</param>
        /// <param name="targetConnectionContext">The target connection context.</param>
        /// <param name="operationDetailsProvider">The operation details provider.</param>
        /// <returns>The <see cref="ApplyOperationHelper"/> instance.</returns>
        private ApplyOperationHelper CreateOperationApplier(
            ConnectionContext sourceConnectionContext,
            ConnectionContext targetConnectionContext,
            IOperationDetailsProvider operationDetailsProvider)
        {
            // The identifiers of this service instance label the rollback result in history.
            var workflowId = ServiceEnvironment.Instance.ServiceInstanceInfo.ServiceId;
            var serviceInstanceName = ServiceEnvironment.Instance.ServiceInstanceInfo.ComputerName;

            return new ApplyOperationHelper(workflowId, serviceInstanceName, operationDetailsProvider, sourceConnectionContext, targetConnectionContext);
        }

        /// <summary>
        /// Creates the rollback request.
        /// </summary>
        /// <param name="originalRequest">The original request.</param>
        /// <param name="targetObject">The target object.</param>
        /// <param name="reimportedTargetObject">The reimported target object.</param>
        /// <returns> The rollback request.</returns>
        private ServiceModel.Internal.Request CreateRollbackRequest(ServiceModel.Internal.Request originalRequest, UnifiedModel.SystemEntry targetObject, UnifiedModel.SystemEntry reimportedTargetObject)
        {
            // A missing request yields no reverse request, so that side of the operation is left
            // untouched.
            if (originalRequest == null)
            {
                return null;
            }

            ServiceModel.Internal.Request rollbackRequest = null;

            // Request types not listed here leave the result null.
            switch (originalRequest.Type)
            {
                case ServiceModel.Internal.RequestType.Provision:
                    // A provision created the object, so the reverse is a deprovision that deletes
                    // it. Nested steps are passed on unchanged so that they are undone as part of
                    // the same request.
                    var deprovisionRequest = new ServiceModel.Internal.DeprovisionRequest { DeprovisionActionType = ServiceModel.DeprovisionAction.Delete };
                    foreach (var nestedOperation in originalRequest.AsProvisionRequest().NestedOperations)
                    {
                        deprovisionRequest.NestedOperations.Add(nestedOperation);
                    }

                    rollbackRequest = new ServiceModel.Internal.Request(deprovisionRequest);
                    break;
                case ServiceModel.Internal.RequestType.Update:
                    var updateRequest = this.CreateUpdateRequestFromAttributes(originalRequest.AsUpdateRequest().Attributes, targetObject, reimportedTargetObject);

                    // The parent path is reset only when the original update set one and the
                    // object now sits somewhere other than where it was recorded. An object
                    // already back in place gets no move.
                    if (!string.IsNullOrEmpty(originalRequest.AsUpdateRequest().ParentPath) && reimportedTargetObject.ParentPath != targetObject.ParentPath)
                    {
                        updateRequest.ParentPath = targetObject.ParentPath;
                    }

                    // The name follows the same rule as the parent path: it is restored only if
                    // the update set a name and the current name differs from the recorded one.
                    if (!string.IsNullOrEmpty(originalRequest.AsUpdateRequest().Name) && reimportedTargetObject.Name != targetObject.Name)
                    {
                        updateRequest.Name = targetObject.Name;
                    }

                    // The reference attribute names are copied so that the applier processes them;
                    // the inverted reference values themselves are attached to the operation in
                    // CreateRollbackOperation.
                    if (originalRequest.AsUpdateRequest().UpdatedRefAttributes.Count > 0)
                    {
                        updateRequest.UpdatedRefAttributes.AddRange(originalRequest.AsUpdateRequest().UpdatedRefAttributes);
                    }

                    foreach (var nestedOperation in originalRequest.AsUpdateRequest().NestedOperations)
                    {
                        updateRequest.NestedOperations.Add(nestedOperation);
                    }

                    rollbackRequest = new ServiceModel.Internal.Request(updateRequest);
                    break;
                case ServiceModel.Internal.RequestType.Deprovision:
                    // A deprovision that deleted the object cannot be reversed because nothing is
                    // left to update. Only deprovisions that changed attributes are turned back
                    // into updates.
                    if (originalRequest.AsDeprovisionRequest().DeprovisionActionType == ServiceModel.DeprovisionAction.Delete)
                    {
                        throw new InvalidOperationException("The operation contains an unsupported request type.");
                    }

                    var modifyRollbackRequest = this.CreateUpdateRequestFromAttributes(originalRequest.AsDeprovisionRequest().Attributes, targetObject, reimportedTargetObject);

                    // As for an update, the reference attribute names and the nested operations are passed on, so that
                    // the applier undoes the reference values and nested operations that CreateRollbackOperation attaches.
                    modifyRollbackRequest.UpdatedRefAttributes.AddRange(originalRequest.AsDeprovisionRequest().UpdatedRefAttributes);
                    foreach (var nestedOperation in originalRequest.AsDeprovisionRequest().NestedOperations)
                    {
                        modifyRollbackRequest.NestedOperations.Add(nestedOperation);
                    }

                    rollbackRequest = new ServiceModel.Internal.Request(modifyRollbackRequest);
                    break;
            }

            return rollbackRequest;
        }

        /// <summary>
        /// Creates the rollback operation
        /// </summary>
        /// <param name="originalOperation">The original operation</param>
        /// <param name="sourceConnector">The source connector</param>
        /// <param name="targetConnector">The target connector</param>
        /// <param name="resultObject">The result object</param>
        /// <returns> The rollback operation</returns>
        private ServiceModel.Internal.IOperation CreateRollbackOperation(
            ServiceModel.Internal.IOperation originalOperation,
            IQcConnectorConnection sourceConnector,
            IQcConnectorConnection targetConnector,
            UnifiedModel.SystemEntry resultObject)
        {
            UnifiedModel.SystemEntry reimportedTargetEntry = originalOperation.TargetObject;
            UnifiedModel.SystemEntry reimportedSourceEntry = originalOperation.SourceObject;

            // The target is re-read so that the reverse changes are computed against its present
            // state rather than the state stored in history. For a provision, the object only
            // exists as the stored result object, so that is what is re-read.
            if (originalOperation.OperationRequest != null)
            {
                if (originalOperation.OperationRequest.Type == ServiceModel.Internal.RequestType.Provision)
                {
                    // The result object is null for nested operations, so a nested provision
                    // re-reads a null entry.
                    reimportedTargetEntry = targetConnector.ReimportObject(resultObject, this.CreateUsedAttributesList(originalOperation.OperationRequest, resultObject));
                }
                else
                {
                    reimportedTargetEntry = targetConnector.ReimportObject(originalOperation.TargetObject, this.CreateUsedAttributesList(originalOperation.OperationRequest, originalOperation.TargetObject));
                }
            }

            // The source side only changed if a back-sync request was recorded; without one, the
            // stored source object is used as is.
            if (originalOperation.BackSyncRequest != null)
            {
                reimportedSourceEntry = sourceConnector.ReimportObject(originalOperation.SourceObject, this.CreateUsedAttributesList(originalOperation.BackSyncRequest, originalOperation.SourceObject));
            }

            var rollbackOperationRequest = this.CreateRollbackRequest(originalOperation.OperationRequest, originalOperation.TargetObject, reimportedTargetEntry);
            var rollbackBackSyncRequest = this.CreateRollbackRequest(originalOperation.BackSyncRequest, originalOperation.SourceObject, reimportedSourceEntry);

            // The type defaults to Update. The switch below changes it to Provision only when a
            // provision is being undone, because the applier needs to know that the reverse of a
            // provision is a deprovision.
            var rollbackOperation = new RollbackOperation
            {
                Type = ServiceModel.Internal.OperationType.Updating,
                SourceConnectionId = originalOperation.SourceConnectionId,
                TargetConnectionId = originalOperation.TargetConnectionId,
                SourceObject = reimportedSourceEntry,
                TargetObject = reimportedTargetEntry,
                OperationRequest = rollbackOperationRequest,
                BackSyncRequest =  rollbackBackSyncRequest,
                OriginalOperation = originalOperation
            };

            UnifiedModel.QcAttributeNameCollection updatedRefAttributes = null;
            IList<ServiceModel.NestedOperationsDescriptor> nestedOperations = new List<ServiceModel.NestedOperationsDescriptor>();

            if (originalOperation.OperationRequest != null)
            {
                switch (originalOperation.OperationRequest.Type)
                {
                    case ServiceModel.Internal.RequestType.Provision:
                        rollbackOperation.Type = ServiceModel.Internal.OperationType.Provisioning;
                        nestedOperations = originalOperation.OperationRequest.AsProvisionRequest().NestedOperations;
                        break;
                    case ServiceModel.Internal.RequestType.Update:
                        rollbackOperation.Type = ServiceModel.Internal.OperationType.Updating;
                        updatedRefAttributes = originalOperation.OperationRequest.AsUpdateRequest().UpdatedRefAttributes;
                        nestedOperations = originalOperation.OperationRequest.AsUpdateRequest().NestedOperations;
                        break;
                    case ServiceModel.Internal.RequestType.Deprovision:
                        rollbackOperation.Type = ServiceModel.Internal.OperationType.Updating;
                        updatedRefAttributes = originalOperation.OperationRequest.AsDeprovisionRequest().UpdatedRefAttributes;
                        nestedOperations = originalOperation.OperationRequest.AsDeprovisionRequest().NestedOperations;
                        break;
                }

                if (updatedRefAttributes != null)
                {
                    foreach (var updatedRefAttribute in updatedRefAttributes)
                    {
                        // Passing -1 with an empty filter is used here to fetch all recorded
                        // values for the attribute.
                        var operationValues = Managers.SyncHistoryManager.GetReferenceOperationValues(originalOperation, updatedRefAttribute, UnifiedModel.Internal.EmptyArray<ServiceModel.Internal.PropertyFilter>.Instance, -1);
                        rollbackOperation.KeepReferenceOperationValues(updatedRefAttribute, this.MakeRefAttributeOperationValues(operationValues));
                    }
                }

                // Nested operations are undone recursively under the same cookie, and each one
                // reads its own history. Nested levels receive a null result object.
                foreach (var cookie in nestedOperations)
                {
                    var nestedOperationsList = Managers.SyncHistoryManager.GetNestedOperations(originalOperation, cookie.Cookie, UnifiedModel.Internal.EmptyArray<ServiceModel.Internal.OperationPropertyFilter>.Instance, -1);
                    var rollbackNestedOperations = new List<ServiceModel.Internal.IOperation>();

                    foreach (var nestedOperation in nestedOperationsList)
                    {
                        rollbackNestedOperations.Add(this.CreateRollbackOperation(nestedOperation, sourceConnector, targetConnector, null));
                    }

                    rollbackOperation.KeepNestedOperations(cookie.Cookie, rollbackNestedOperations);
                }
            }

            if (originalOperation.BackSyncRequest != null)
            {
                // The back-sync request is always read as an update request; any other request
                // type recorded here is not handled on this path.
                var refAttributes = originalOperation.BackSyncRequest.AsUpdateRequest().UpdatedRefAttributes;
                foreach (var updatedRefAttribute in refAttributes)
                {
                    var operationValues = Managers.SyncHistoryManager.GetBackSyncReferenceOperationValues(originalOperation, updatedRefAttribute, new ServiceModel.Internal.PropertyFilter[0], -1);
                    rollbackOperation.KeepBackSyncReferenceOperationValues(updatedRefAttribute, this.MakeRefAttributeOperationValues(operationValues));
                }

                foreach (var cookie in originalOperation.BackSyncRequest.AsUpdateRequest().NestedOperations)
                {
                    var nestedOperations2 = Managers.SyncHistoryManager.GetNestedOperations(originalOperation, cookie.Cookie, UnifiedModel.Internal.EmptyArray<ServiceModel.Internal.OperationPropertyFilter>.Instance, -1);
                    var rollbacksNestedOperations = new List<ServiceModel.Internal.IOperation>();
                    foreach (var nestedOperation in nestedOperations2)
                    {
                        rollbacksNestedOperations.Add(this.CreateRollbackOperation(nestedOperation, sourceConnector, targetConnector, null));
                    }

                    // Back-sync nested rollbacks are stored through the same KeepNestedOperations
                    // as the target side. A cookie that appears on both sides is passed twice.
                    rollbackOperation.KeepNestedOperations(cookie.Cookie, rollbacksNestedOperations);
                }
            }

            return rollbackOperation;
        }

        /// <summary>
        /// Creates update request for rolling back.
        /// </summary>
        /// <param name="attributes">The attributes.</param>
        /// <param name="targetObject">The target object.</param>
        /// <param name="reimportedTargetObject">The reimported target object.</param>
        /// <returns> Update request</returns>
        private ServiceModel.UpdateRequest CreateUpdateRequestFromAttributes(
            UnifiedModel.QcAttributeModificationCollection attributes,
            UnifiedModel.SystemEntry targetObject,
            UnifiedModel.SystemEntry reimportedTargetObject)
        {
            var updateRequest = new ServiceModel.UpdateRequest();

            foreach (var attribute in attributes)
            {
                switch (attribute.Operation)
                {
                    case UnifiedModel.QcAttributeOperation.Replace:
                        // For a replace, the prior values come from the object as it was recorded
                        // before the change. If that object had no such attribute, an empty
                        // collection is written, so the replace clears whatever the sync set.
                        var entryValues = UnifiedModel.Internal.EmptyArray<object>.Instance as ICollection;
                        if (targetObject.Attributes[attribute.Name] != null)
                        {
                            entryValues = targetObject.Attributes[attribute.Name].Values;
                        }

                        updateRequest.Attributes.Add(new UnifiedModel.QcAttributeModification(attribute.Name, attribute.Type, entryValues, UnifiedModel.QcAttributeOperation.Replace));
                        break;
                    case UnifiedModel.QcAttributeOperation.Add:
                        // Undoing an add means deleting exactly the values that were added; values
                        // the object had before are left alone.
                        updateRequest.Attributes.Add(new UnifiedModel.QcAttributeModification(attribute.Name, attribute.Type, attribute.Values, UnifiedModel.QcAttributeOperation.Delete));
                        break;
                    case UnifiedModel.QcAttributeOperation.Delete:
                        // Undoing a delete means adding the same recorded values back.
                        updateRequest.Attributes.Add(new UnifiedModel.QcAttributeModification(attribute.Name, attribute.Type, attribute.Values, UnifiedModel.QcAttributeOperation.Add));
                        break;
                }
            }

            // Runs the attribute rules against the object as it is now, so that the reverse
            // request is adjusted to its current state. Skipped when there is no re-read object.
            if (reimportedTargetObject != null)
            {
                var attributeSetter = AttributeRulesCalculator.CreateAttributeSetter(reimportedTargetObject, new ServiceModel.Internal.Request(updateRequest));
                attributeSetter.Finish();
            }

            return updateRequest;
        }

        /// <summary>
        /// Creates used attributes list.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="entry">The entry.</param>
        /// <returns>Used attributes list</returns>
        private UnifiedModel.QcAttributeNameCollection CreateUsedAttributesList(ServiceModel.Internal.Request request, UnifiedModel.SystemEntry entry)
        {
            var attributesToLoad = new UnifiedModel.QcAttributeNameCollection();
            UnifiedModel.QcAttributeNameCollection updatedRefAttributes = null;

            if (entry != null)
            {
                // The attribute set starts from every attribute already held on the recorded
                // entry, so the re-read object can be compared with it attribute by attribute. A
                // null entry contributes nothing.
                attributesToLoad.AddRange(entry.Attributes.Select(a => a.Name));
            }

            UnifiedModel.QcAttributeModificationCollection QcAttributeModificationCollection = null;

            // A provision adds no extra names; it re-reads only the attributes of the entry.
            switch (request.Type)
            {
                case ServiceModel.Internal.RequestType.Update:
                    QcAttributeModificationCollection = request.AsUpdateRequest().Attributes;
                    updatedRefAttributes = request.AsUpdateRequest().UpdatedRefAttributes;
                    break;
                case ServiceModel.Internal.RequestType.Deprovision:
                    QcAttributeModificationCollection = request.AsDeprovisionRequest().Attributes;
                    updatedRefAttributes = request.AsDeprovisionRequest().UpdatedRefAttributes;
                    break;
            }

            if (QcAttributeModificationCollection != null)
            {
                foreach (var attribute in QcAttributeModificationCollection)
                {
                    // Names are added only if not already present, so each attribute is requested
                    // once. Example: with entry attributes {cn, mail} and a change to {mail,
                    // title}, the load list becomes {cn, mail, title}.
                    if (!attributesToLoad.Contains(attribute.Name))
                    {
                        attributesToLoad.Add(attribute.Name);
                    }
                }
            }

            if (updatedRefAttributes != null)
            {
                foreach (var attributeName in updatedRefAttributes)
                {
                    if (!attributesToLoad.Contains(attributeName))
                    {
                        attributesToLoad.Add(attributeName);
                    }
                }
            }

            return attributesToLoad;
        }

        /// <summary>
        /// Makes reference attribute operation values.
        /// </summary>
        /// <param name="refOperationValues">The reference operation values.</param>
        /// <returns> Reference attribute operations</returns>
        private List<ServiceModel.Internal.RefAttributeOperationValue> MakeRefAttributeOperationValues(IEnumerable<ServiceModel.Internal.IRefAttributeOperationValue> refOperationValues)
        {
            var refAttributeOperationValues = new List<ServiceModel.Internal.RefAttributeOperationValue>();

            foreach (var refOperationValue in refOperationValues)
            {
                var refAttrOperationValue = new ServiceModel.Internal.RefAttributeOperationValue();
                refAttrOperationValue.ValueSystemEntry = refOperationValue.ValueSystemEntry;
                // Each reference change is inverted: add becomes delete and delete becomes add. An
                // operation other than these three is carried over with its default operation
                // value and only the value entry copied.
                switch (refOperationValue.AttributeOperation)
                {
                    case UnifiedModel.QcAttributeOperation.Add:
                        refAttrOperationValue.AttributeOperation = UnifiedModel.QcAttributeOperation.Delete;
                        break;

                    case UnifiedModel.QcAttributeOperation.Delete:
                        refAttrOperationValue.AttributeOperation = UnifiedModel.QcAttributeOperation.Add;
                        break;

                    case UnifiedModel.QcAttributeOperation.Replace:
                        // A replace with a recorded previous reference swaps the two entries, so
                        // the old reference is restored in place of the new one.
                        if (refOperationValue.ReplacedValueSystemEntry != null)
                        {
                            refAttrOperationValue.AttributeOperation = UnifiedModel.QcAttributeOperation.Replace;
                            refAttrOperationValue.ValueSystemEntry = refOperationValue.ReplacedValueSystemEntry;
                            refAttrOperationValue.ReplacedValueSystemEntry = refOperationValue.ValueSystemEntry;
                        }
                        else
                        {
                            // With no previous reference on record, the reference added by the
                            // replace is simply removed.
                            refAttrOperationValue.AttributeOperation = UnifiedModel.QcAttributeOperation.Delete;
                        }

                        break;
                }

                refAttributeOperationValues.Add(refAttrOperationValue);
            }

            return refAttributeOperationValues;
        }

#if QC53_CONTRACTS
        /// <summary>
        /// Older-format operations are converted and then sent through the same rollback path.
        /// </summary>
        void JalneBex.ServiceModel.IQcRollback.Rollback(JalneBex.SyncHistory.SyncHistoryOperation operation)
        {
            this.Rollback(QC53DataTransformation.ConvertFrom53(operation));
        }
#endif
    }
}
