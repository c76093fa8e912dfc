using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.ServiceModel.Internal;
using IQcService = Torritix.QuickConnect.ServiceModel.Internal.IQcService;
using Torritix.QuickConnect.ServiceModel;
using static Torritix.QuickConnect.Server.Managers;
using Torritix.QuickConnect.ServerCommon.Exceptions;
using Torritix.QuickConnect.ServerCommon.Properties;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using Torritix.QuickConnect.Server.Execution;
using Torritix.QuickConnect.ConnectorSpace;
using Torritix.QuickConnect.Calculators;
using Torritix.QuickConnect.Server.Calculators;
using Torritix.QuickConnect.ConfigurationManagers;
using Torritix.QuickConnect.Server.Extensions;
using Torritix.QuickConnect.Server.SingleObjectOperations;
using System.ServiceModel;
using System.Diagnostics;
using Torritix.QuickConnect.MappingStorage;
using static Torritix.QuickConnect.QcProjects.DbManagers;
using Torritix.QuickConnect.QcProjects;
using Torritix.QuickConnect.Server.OperationAppliers;
using NLog;
using Torritix.QuickConnect.ServerCommon;
using Torritix.QuickConnect.ServiceModelPublic;
using System.IdentityModel.Policy;
using System.IdentityModel.Selectors;
using Torritix.QuickConnect.Server.ServiceEnvironments;

namespace Torritix.QuickConnect.Server
{
    /// <summary>
    /// A single instance serves all calls concurrently, so the methods keep per-call state in
    /// locals rather than in fields.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    internal class MainWCFService : IQcService
#if QC53_CONTRACTS
        , JalneBex.ServiceModel.IQcService
#endif
    {
        /// <summary>
        /// The "{" and "}" debug lines mark the entry and exit of each call. The exit line is in
        /// the finally block, so it is written even when the call throws.
        /// </summary>
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        // =========== Connections ===========

        public Connection[] EnumerateConnections()
        {
            log.Debug("{");
            try
            {
                return ConfigManagers.ConnectionConfigManager.EnumerateConnections();
            }
            finally
            {
                log.Debug("}");
            }
        }

        public Connection GetConnectionById(Guid id)
        {
            log.Debug("{");
            try
            {
                return ConfigManagers.ConnectionConfigManager.GetConnectionById(id);
            }
            finally
            {
                log.Debug("}");
            }
        }

        public Connection[] GetConnectionsByNameFilter(string nameFilter)
        {
            log.Debug("{");
            try
            {
                return ConfigManagers.ConnectionConfigManager.GetConnectionsByNameFilter(nameFilter);
            }
            finally
            {
                log.Debug("}");
            }
        }

        /// <summary>
        /// Extension commands and both parameter sets are encrypted on the incoming object before
        /// it is saved, so the stored connection never holds them in plain form.
        /// </summary>
        public void SaveConnection(Connection connection)
        {
            log.Debug("{");
            try
            {
                foreach (ConnectionExtensionHandler handler in connection.ExtensionHandlers)
                {
                    ServiceEnvironment.Instance.SharedEncryption.EncryptExtension(handler.ExtensionCommand);
                }

                ServiceEnvironment.Instance.SharedEncryption.EncryptConnectionParameters(connection.ConnectionParameters);
                ServiceEnvironment.Instance.SharedEncryption.EncryptConnectionParameters(connection.RemoteAccessParameters);

                ConfigManagers.ConnectionConfigManager.SaveConnection(connection);
            }
            finally
            {
                log.Debug("}");
            }
        }

        public void DeleteConnection(Guid id)
        {
            log.Debug("{");
            try
            {
                ConfigManagers.ConnectionConfigManager.DeleteConnection(id);
            }
            finally
            {
                log.Debug("}");
            }
        }

        // =========== Workflows ===========

        public Workflow[] EnumerateWorkflows()
        {
            log.Debug("{");
            try
            {
                return ConfigManagers.WorkflowConfigManager.EnumerateWorkflows();
            }
            finally
            {
                log.Debug("}");
            }
        }

        public Workflow GetWorkflowById(Guid id)
        {
            log.Debug("{");
            try
            {
                return ConfigManagers.WorkflowConfigManager.GetWorkflowById(id);
            }
            finally
            {
                log.Debug("}");
            }
        }

        public Workflow[] GetWorkflowsByNameFilter(string nameFilter)
        {
            log.Debug("{");
            try
            {
                return ConfigManagers.WorkflowConfigManager.GetWorkflowsByNameFilter(nameFilter);
            }
            finally
            {
                log.Debug("}");
            }
        }

        /// <summary>
        /// Before saving, the extension value rules in every step's rules are encrypted. Provision
        /// steps use their initial population rules, Update steps their update rules and
        /// Deprovision steps their deprovision rules.
        /// </summary>
        public void SaveWorkflow(Workflow workflow)
        {
            log.Debug("{");
            try
            {
                foreach (var extensionRule in workflow.Steps
                    .SelectMany(s =>
                    {
                        switch (s.StepSyncSettings.Type)
                        {
                            case SyncSettingsType.Provision:
                                return s.StepSyncSettings.AsProvisionSyncSettings.InitialPopulationRules;
                            case SyncSettingsType.Update:
                                return s.StepSyncSettings.AsUpdateSyncSettings.UpdateRules;
                            case SyncSettingsType.Deprovision:
                                return s.StepSyncSettings.AsDeprovisionSyncSettings.DeprovisionRules;
                            default:
                                return null;
                        }
                    })
                    .Where(r => r.ValueRule.RuleType == ValueGenerationRuleType.Extension)
                    .Select(r => r.ValueRule.AsExtensionRule)
                )
                {
                    ServiceEnvironment.Instance.SharedEncryption.EncryptExtension(extensionRule.Extension);
                }

                ConfigManagers.WorkflowConfigManager.SaveWorkflow(workflow);
            }
            finally
            {
                log.Debug("}");
            }
        }

        public void DeleteWorkflow(Guid id)
        {
            log.Debug("{");
            try
            {
                ConfigManagers.WorkflowConfigManager.DeleteWorkflow(id);
            }
            finally
            {
                log.Debug("}");
            }
        }

        public WorkflowScheduleConfiguration GetWorkflowSchedule(Guid workflowId)
        {
            log.Debug("{");
            try
            {
                return ConfigManagers.WorkflowScheduleConfigManager.GetWorkflowSchedule(workflowId);
            }
            finally
            {
                log.Debug("}");
            }
        }

        public void SaveWorkflowSchedule(WorkflowScheduleConfiguration scheduleConfig)
        {
            log.Debug("{");
            try
            {
                ConfigManagers.WorkflowScheduleConfigManager.SaveWorkflowSchedule(scheduleConfig);
            }
            finally
            {
                log.Debug("}");
            }
        }

        public WorkflowScheduleConfiguration[] GetAllWorkflowSchedules()
        {
            log.Debug("{");
            try
            {
                return ConfigManagers.WorkflowScheduleConfigManager.GetAllWorkflowSchedules();
            }
            finally
            {
                log.Debug("}");
            }
        }

        // =========== Email Configs ===========

        public EmailConfig[] EnumerateMailConfigs()
        {
            log.Debug("{");
            try
            {
                return ConfigManagers.MailConfigurationsManager.EnumerateMailConfigs();
            }
            finally
            {
                log.Debug("}");
            }
        }

        /// <summary>
        /// Only secure parameters that are not yet encrypted are encrypted, so values saved earlier
        /// are not encrypted a second time. An empty or null value is stored as an empty byte array
        /// instead of being passed to the encryptor.
        /// </summary>
        public void SaveMailConfig(EmailConfig config)
        {
            log.Debug("{");
            try
            {
                foreach (var param in config.Config.GetSecureParameters())
                {
                    if (!param.IsEncrypted)
                    {
                        param.EncryptedValue = string.IsNullOrEmpty(param.Value) ? new byte[] { } : ServiceEnvironment.Instance.SharedEncryption.EncryptString(param.Value);
                    }
                }

                ConfigManagers.MailConfigurationsManager.SaveMailConfig(config);
            }
            finally
            {
                log.Debug("}");
            }
        }

        public void DeleteMailConfig(Guid id)
        {
            log.Debug("{");
            try
            {
                ConfigManagers.MailConfigurationsManager.DeleteMailConfig(id);
            }
            finally
            {
                log.Debug("}");
            }
        }

        // =========== Linked Connections Pairs ===========

        public LinkedConnectionsPair[] EnumerateLinkedConnectionsPairs()
        {
            log.Debug("{");
            try
            {
                return ConfigManagers.LinkedConnectionsPairConfigManager.EnumerateLinkedConnectionsPairs();
            }
            finally
            {
                log.Debug("}");
            }
        }

        public LinkedConnectionsPair GetLinkedConnectionsPairById(Guid id)
        {
            log.Debug("{");
            try
            {
                return ConfigManagers.LinkedConnectionsPairConfigManager.GetLinkedConnectionsPairById(id);
            }
            finally
            {
                log.Debug("}");
            }
        }

        public void SaveLinkedConnectionsPair(LinkedConnectionsPair mappingConfig)
        {
            log.Debug("{");
            try
            {
                ConfigManagers.LinkedConnectionsPairConfigManager.SaveLinkedConnectionsPair(mappingConfig);
            }
            finally
            {
                log.Debug("}");
            }
        }

        public void DeleteLinkedConnectionsPair(Guid id)
        {
            log.Debug("{");
            try
            {
                ConfigManagers.LinkedConnectionsPairConfigManager.DeleteLinkedConnectionsPair(id);
            }
            finally
            {
                log.Debug("}");
            }
        }

        public MappingScheduleConfiguration GetMappingSchedule(Guid connectionsPairId, Guid typesPairId)
        {
            log.Debug("{");
            try
            {
                return ConfigManagers.MappingScheduleConfigManager.GetMappingSchedule(connectionsPairId, typesPairId);
            }
            finally
            {
                log.Debug("}");
            }
        }

        public void SaveMappingSchedule(MappingScheduleConfiguration scheduleConfig)
        {
            log.Debug("{");
            try
            {
                ConfigManagers.MappingScheduleConfigManager.SaveMappingSchedule(scheduleConfig);
            }
            finally
            {
                log.Debug("}");
            }
        }

        public MappingScheduleConfiguration[] GetAllMappingSchedules()
        {
            log.Debug("{");
            try
            {
                return ConfigManagers.MappingScheduleConfigManager.GetAllMappingSchedules();
            }
            finally
            {
                log.Debug("}");
            }
        }


        // =========== Sync operations ===========

        public long StartWorkflowRun(Guid workflowId, IList<Guid> stepsFilter, bool commitChanges)
        {
            log.Debug("{");
            try
            {
                return Managers.ExecutionManager.StartWorkflow(workflowId, stepsFilter, commitChanges);
            }
            finally
            {
                log.Debug("}");
            }
        }

        public long StartWorkflowQuickRun(Guid workflowId, IList<Guid> stepsFilter, bool commitChanges)
        {
            log.Debug("{");
            try
            {
                return Managers.ExecutionManager.StartWorkflowQuick(workflowId, stepsFilter, commitChanges);
            }
            finally
            {
                log.Debug("}");
            }
        }

        public void StopWorkflowRun(long runId)
        {
            log.Debug("{");
            try
            {
                Managers.ExecutionManager.StopWorkflowRun(runId);
            }
            finally
            {
                log.Debug("}");
            }
        }

        public void CommitWorkflowRun(long runId)
        {
            log.Debug("{");
            try
            {
                Managers.ExecutionManager.CommitWorkflowRun(runId);
            }
            finally
            {
                log.Debug("}");
            }
        }

        /// <summary>
        /// Pushes one object through one workflow step right away. The method reimports the source
        /// and its mapped target, checks both against their connection filters, calculates a
        /// Provision, Update or Deprovision operation, applies it and records it. It returns the
        /// resulting target object, or null when nothing applies. Every failure is raised as an
        /// exception.
        /// </summary>
        public SystemEntry RunWorkflowStepWithObject(Guid workflowId, Guid workflowStepId, SystemEntry sourceObject)
        {
            log.Debug("{");
            if (log.IsDebugEnabled)
            {
                log.Debug("workflowId: {0}", workflowId);
                log.Debug("workflowStepId: {0}", workflowStepId);
                // sourceObject is serialized here before any null check, and only when debug
                // logging is on.
                log.Debug("sourceObject: {0}", sourceObject.GetXmlRepresentation());
            }
            // The extension processor and connector cache are created before the try block so that
            // the finally block can always dispose them. The disposal then also covers the early
            // returns and every throw inside the try block.
            QcExtensionCommandProcessor extensionProcessor = new QcExtensionCommandProcessor();
            ConnectedConnectorsCache connectorCache = new ConnectedConnectorsCache(Providers.QcConnectorConnectionProvider);
            try
            {
                // Obtain workflow & step
                Workflow workflow = ConfigManagers.WorkflowConfigManager.GetWorkflowById(workflowId);
                // The step is looked up by its id in the workflow's step collection. An unknown
                // workflow or step id fails here, before any connection is touched.
                WorkflowStep step = workflow.Steps[workflowStepId];
                SyncSettings syncSettings = step.StepSyncSettings;

                Connection sourceConnection = ConfigManagers.ConnectionConfigManager.GetConnectionById(step.SourceConnectionId);
                if (sourceConnection == null)
                {
                    throw new QcServiceException(ErrorStrings.CanNotObtainSourceConnection);
                }

                Connection targetConnection = ConfigManagers.ConnectionConfigManager.GetConnectionById(step.TargetConnectionId);
                if (targetConnection == null)
                {
                    throw new QcServiceException(ErrorStrings.CanNotObtainTargetConnection);
                }

                QcConnectorInfo sourceConnectorInfo = Providers.LocalConnectorProvider.GetConnectorInfoById(sourceConnection.ConnectorId);
                if (sourceConnectorInfo == null)
                {
                    throw new QcServiceException(String.Format("Connector with id '{0}' is not found.", sourceConnection.ConnectorId));
                }

                QcConnectorInfo targetConnectorInfo = Providers.LocalConnectorProvider.GetConnectorInfoById(targetConnection.ConnectorId);
                if (targetConnectorInfo == null)
                {
                    throw new QcServiceException(String.Format("Connector with id '{0}' is not found.", targetConnection.ConnectorId));
                }

                // The used-attribute cache is built from the full configuration: all workflows,
                // connections, linked pairs and password rules. The attributes it yields for
                // import and for the schema therefore cover every place where an attribute is
                // used, not just this step.
                UsedAttributesCache usedAttributesCache = new UsedAttributesCache(
                    ConfigManagers.WorkflowConfigManager.EnumerateWorkflows(),
                    ConfigManagers.ConnectionConfigManager.EnumerateConnections(),
                    ConfigManagers.LinkedConnectionsPairConfigManager.EnumerateLinkedConnectionsPairs(),
                    Managers.PasswordConfigurationManager.ReadPasswordSynchRules(), connectorCache);

                // true is passed here so that the connector spaces and mapping storage are
                // obtained even if they do not exist yet. GetMappedObject passes false instead and
                // treats a missing space as "no mapping".
                IConnectorSpace sourceConnectorSpace = DbManagers.ConnectorSpaceManager.GetConnectorSpace(sourceConnection.Id, true);
                IConnectorSubSpace sourceConnectorSubSpace = sourceConnectorSpace.GetSubSpace(step.SourceObjectType);

                IConnectorSpace targetConnectorSpace = DbManagers.ConnectorSpaceManager.GetConnectorSpace(targetConnection.Id, true);
                IConnectorSubSpace targetConnectorSubSpace = targetConnectorSpace.GetSubSpace(step.TargetObjectType);

                LinkedConnectionsPair connectionsPair = GetLinkedConnectionsPairById(step.LinkedConnectionsPairId);
                // The step's linked pair must still exist and still contain the step's type pair.
                // Otherwise the mapping sub-storage below would not match the step.
                if (connectionsPair == null || !connectionsPair.LinkedObjectTypePairs.Contains(step.LinkedObjectTypesPairId))
                {
                    throw new QcServiceException(ErrorStrings.CanNotObtainLinkedConnectionPair);
                }

                IMappingStorage mappingStorage = DbManagers.MappingStorageManager.GetMappingStorage(connectionsPair, true);
                IMappingSubStorage mappingSubStorage = mappingStorage.GetSubStorage(step.LinkedObjectTypesPairId);

                var sourceConnector = connectorCache.GetConnector(sourceConnection, sourceConnectorInfo);
                UsedAttributes sourceUsedAttributes = usedAttributesCache.GetUsedAttributes(step.SourceObjectType, sourceConnection, sourceConnectorInfo);
                var reimportedSourceObject = sourceConnector.ReimportObject(sourceObject, sourceUsedAttributes.AttributesForImport);

                // The anchor comes from the reimported object when the connector returned one, and
                // from the caller's object otherwise. A deleted source can therefore still be
                // matched to its mapping.
                var sourceAnchor = null == reimportedSourceObject ?
                    AnchorBuilder.CreateAnchor(sourceObject, sourceConnection.UniqueIdAttributes) :
                    AnchorBuilder.CreateAnchor(reimportedSourceObject, sourceConnection.UniqueIdAttributes);
                if (log.IsDebugEnabled)
                {
                    log.Debug("sourceAnchor: {0}", sourceAnchor);
                    log.Debug("reimportedSourceObject: {0}", null == reimportedSourceObject ? "null" : reimportedSourceObject.GetXmlRepresentation());
                }

                var targetConnector = connectorCache.GetConnector(targetConnection, targetConnectorInfo);
                UsedAttributes targetUsedAttributes = usedAttributesCache.GetUsedAttributes(step.TargetObjectType, targetConnection, targetConnectorInfo);

                SystemEntry reimportedTargetObject = null;
                // Mapping data is looked up by the source anchor. With no mapping,
                // reimportedTargetObject stays null, targetInScope stays false, and only a
                // Provision step can go on past the target check.
                var mappingData = mappingSubStorage.GetMappingDataFor(sourceConnection.Id, sourceAnchor);
                if (null != mappingData)
                {
                    var targetAnchor = mappingData.Anchor[targetConnection.Id];
                    SystemEntry targetObject = targetConnectorSubSpace.GetObject(targetAnchor);
                    // A mapped anchor whose object is missing from the target connector space also
                    // leaves reimportedTargetObject null. It is then handled like the unmapped
                    // case.
                    if (null != targetObject)
                        reimportedTargetObject = targetConnector.ReimportObject(targetObject, targetUsedAttributes.AttributesForImport);

                    if (log.IsDebugEnabled)
                    {
                        log.Debug("targetAnchor: {0}", targetAnchor);
                        log.Debug("targetObject: {0}", null == targetObject ? "null" : targetObject.GetXmlRepresentation());
                        log.Debug("reimportedTargetObject: {0}", null == reimportedTargetObject ? "null" : reimportedTargetObject.GetXmlRepresentation());
                    }
                }
                else
                {
                    log.Debug("mapping data not found.");
                }

                // Each side gets its own connection cache over its connector space. The same two
                // contexts are shared by the filters, the calculator and the applier.
                ConnectionCache sourceConnectionCache = new ConnectionCache(sourceConnectorSpace);
                ConnectionCache targetConnectionCache = new ConnectionCache(targetConnectorSpace);

                ConnectionContext sourceContext = new ConnectionContext(sourceConnection, sourceConnectorInfo, sourceConnector, new UsedSchemaProvider(usedAttributesCache, sourceConnection, sourceConnectorInfo), sourceConnectionCache);
                ConnectionContext targetContext = new ConnectionContext(targetConnection, targetConnectorInfo, targetConnector, new UsedSchemaProvider(usedAttributesCache, targetConnection, targetConnectorInfo), targetConnectionCache);

                // Filters for source and target
                bool inScope = false;
                // A source that could not be reimported is never in scope. A connection with no
                // filter for the object type puts every reimported object in scope.
                if (null != reimportedSourceObject)
                {
                    Filter sourceFilter;
                    if (sourceConnection.Filters.TryGetValue(step.SourceObjectType, out sourceFilter))
                    {
                        // The filter calculator gets both contexts even for a source-only filter.
                        // The target filter below receives the same source and target contexts.
                        FilterCalculator sourceFilterCalculator = new FilterCalculator(sourceFilter, extensionProcessor,
                            sourceConnection.UniqueIdAttributes, sourceContext, targetContext);
                        inScope = sourceFilterCalculator.MeetFilter(reimportedSourceObject);
                    }
                    else
                    {
                        inScope = true;
                    }
                }

                // The connector space is refreshed with the reimported source only when it is in
                // scope. The same anchor is passed as both the old and the new key, so the entry
                // is overwritten in place and never re-keyed.
                if (inScope)
                {
                    log.Debug("source object in scope!");
                    sourceConnectorSubSpace.UpdateObject(sourceAnchor, sourceAnchor, reimportedSourceObject);
                }
                else
                {
                    // An out-of-scope source, including a source that could not be reimported
                    // (deleted), is an error only for Provision and Update. Deprovision goes on,
                    // and the operation then carries a null SourceObject.
                    if (syncSettings.Type == SyncSettingsType.Provision || syncSettings.Type == SyncSettingsType.Update)
                    {
                        throw new QcServiceException("Source object is deleted or out of synchronization scope.");
                    }
                }

                bool targetInScope = false;
                if (null != reimportedTargetObject)
                {
                    Filter targetFilter;
                    if (targetConnection.Filters.TryGetValue(step.TargetObjectType, out targetFilter))
                    {
                        FilterCalculator targetFilterCalculator = new FilterCalculator(targetFilter, extensionProcessor,
                            targetConnection.UniqueIdAttributes, sourceContext, targetContext);
                        targetInScope = targetFilterCalculator.MeetFilter(reimportedTargetObject);
                    }
                    else
                    {
                        targetInScope = true;
                    }
                }

                // The back-sync request always starts as an update request, whatever the step
                // type. It is cleared later only if the calculated direction does not include
                // target to source.
                var operation = new SingleObjectOperation
                    {
                        SourceConnectionId = sourceConnection.Id,
                        TargetConnectionId = targetConnection.Id,
                        SourceObject = inScope ? reimportedSourceObject : null,
                        BackSyncRequest = RequestFactory.CreateUpdateRequest()
                    };

                // The target-side decision depends on the step type. A Provision step with a
                // target already in scope returns that target unchanged, because the object is
                // already mapped. Update and Deprovision need a target in scope and return null
                // without one. Provision goes on only when there is no in-scope target.
                if (targetInScope)
                {
                    log.Debug("target object in scope!");
                    if (syncSettings.Type == SyncSettingsType.Provision)
                    {
                        log.Debug("source object already has mapped object in target connected system.");
                        // This returns before any calculator or applier runs, so nothing is
                        // written and nothing is recorded in sync history.
                        return reimportedTargetObject;
                    }
                    else
                    {
                        operation.TargetObject = reimportedTargetObject;
                    }
                }
                else
                {
                    if (syncSettings.Type != SyncSettingsType.Provision)
                    {
                        log.Debug("source object doesn't have mapped object in target connected system.");
                        return null;
                    }
                }

                // There are two reference calculators with the sides swapped. The second one
                // resolves references from target to source, for back-sync.
                ReferencesCalculator sourceReferencesCalculator =
                    new ReferencesCalculator(connectionsPair, mappingStorage, sourceConnectorSpace, targetConnectorSpace,
                                    sourceConnection, targetConnection);

                ReferencesCalculator targetReferencesCalculator =
                    new ReferencesCalculator(connectionsPair, mappingStorage, targetConnectorSpace, sourceConnectorSpace,
                                    targetConnection, sourceConnection);

                SingleObjectOperationCalculatorHelper calculatorHelper = new SingleObjectOperationCalculatorHelper(
                    sourceContext, targetContext, sourceReferencesCalculator, targetReferencesCalculator, mappingSubStorage);

                OperationCalculator calculator = null;
                // This switch and the applier switch below must cover the same step types. The
                // operation type and request chosen here have to match the applier built for the
                // same setting.
                switch (syncSettings.Type)
                {
                    case SyncSettingsType.Provision:
                        calculator = new ProvisionOperationCalculator(syncSettings.AsProvisionSyncSettings,
                            sourceContext, targetContext, step.SourceObjectType, step.TargetObjectType, extensionProcessor, calculatorHelper, SingleObjectOperationDetailsKeeper.Instance);

                        operation.Type = OperationType.Provisioning;
                        operation.OperationRequest = RequestFactory.CreateProvisionRequest();

                        break;
                    case SyncSettingsType.Update:
                        calculator = new UpdateOperationCalculator(syncSettings.AsUpdateSyncSettings,
                            sourceContext, targetContext, step.SourceObjectType, step.TargetObjectType, extensionProcessor, calculatorHelper, SingleObjectOperationDetailsKeeper.Instance);

                        operation.Type = OperationType.Updating;
                        operation.OperationRequest = RequestFactory.CreateUpdateRequest();

                        break;
                    case SyncSettingsType.Deprovision:
                        calculator = new DeprovisionOperationCalculator(syncSettings.AsDeprovisionSyncSettings,
                            sourceContext, targetContext, step.SourceObjectType, step.TargetObjectType, extensionProcessor, calculatorHelper, SingleObjectOperationDetailsKeeper.Instance);

                        operation.Type = OperationType.Deprovisioning;
                        operation.OperationRequest = RequestFactory.CreateDeprovisionRequest();

                        break;
                    default:
                        throw new InvalidOperationException("Unknown sync settings type");
                }

                RejectionReason reason;
                string reasonExt;
                OperationDirection operationDirection;
                // When the calculator rejects the operation, the rejection reason decides the
                // result. A calculation error is thrown to the caller. Not meeting the step
                // criteria gives null. An up-to-date object returns the current target object,
                // which is null on Provision. Any other reason also gives null. Nothing is applied
                // or written to history in any of these cases.
                if (!calculator.CalculateOperation(operation, out reason, out reasonExt, out operationDirection))
                {
                    if (reason == RejectionReason.CalculationError)
                    {
                        throw new ApplicationException(reasonExt);
                    }
                    else if (reason == RejectionReason.NotMeetCriteria)
                    {
                        log.Debug("source object not meet step criteria!");
                        return null;
                    }
                    else if (reason == RejectionReason.UpToDate)
                    {
                        log.Debug("source object is up-to-date!");
                        return operation.TargetObject;
                    }
                    else
                    {
                        return null;
                    }
                }

                // Each bit of the direction the calculator reports keeps its request, and a
                // missing bit clears it. For example, a result of FromSourceToTarget only keeps
                // OperationRequest and sets BackSyncRequest to null, so the applier writes to the
                // target only. Both requests start out filled (BackSyncRequest in the initializer,
                // OperationRequest in the switch), so this is the one place where a direction is
                // dropped.
                if ((operationDirection & OperationDirection.FromSourceToTarget) == 0)
                {
                    operation.OperationRequest = null;
                }
                if ((operationDirection & OperationDirection.FromTargetToSource) == 0)
                {
                    operation.BackSyncRequest = null;
                }

                OperationApplier operationApplier = null;
                // The applier gets the service id and computer name so that the recorded result
                // shows which service instance applied it.
                Guid serviceId = ServiceEnvironment.Instance.ServiceInstanceInfo.ServiceId;
                string computerName = ServiceEnvironment.Instance.ServiceInstanceInfo.ComputerName;
                IOperationDetailsProvider detailsProvider = SingleObjectOperationDetailsProvider.Instance;
                switch (syncSettings.Type)
                {
                    case SyncSettingsType.Provision:
                        operationApplier = new ProvisionOperationApplier(serviceId, computerName, sourceContext, targetContext, mappingSubStorage, targetConnectorSubSpace, detailsProvider);
                        break;
                    case SyncSettingsType.Update:
                        operationApplier = new UpdateOperationApplier(serviceId, computerName, sourceContext, targetContext, mappingSubStorage, targetConnectorSubSpace, detailsProvider);
                        break;
                    case SyncSettingsType.Deprovision:
                        operationApplier = new DeprovisionOperationApplier(serviceId, computerName, sourceContext, targetContext, mappingSubStorage, targetConnectorSubSpace, detailsProvider);
                        break;
                    default:
                        throw new InvalidOperationException("Unknown sync settings type");
                }

                // The result is saved to sync history before the failure check, so failed
                // single-object runs are recorded too.
                var operationResult = operationApplier.ApplyOperation(operation, extensionProcessor);
                SyncHistoryManager.SaveOperationResult(operationResult, detailsProvider);

                // A failed apply reaches the client as an exception carrying the applier's
                // message, not as a null result.
                if (operationResult.IsFailed)
                {
                    throw new ApplicationException(operationResult.ErrorMessage);
                }

                return operationResult.ResultObject;
            }
            finally
            {
                // Cleanup processing instance
                extensionProcessor.Dispose();
                connectorCache.Dispose();

                log.Debug("}");
            }
        }

        public long StartMappingRun(Guid connectionsPairId, Guid typesPairId, bool commitChanges)
        {
            log.Debug("{");
            try
            {
                return Managers.ExecutionManager.StartMapping(connectionsPairId, typesPairId, commitChanges);
            }
            finally
            {
                log.Debug("}");
            }
        }

        public long StartQuickMappingRun(Guid connectionsPairId, Guid typesPairId, bool commitChanges)
        {
            log.Debug("{");
            try
            {
                return Managers.ExecutionManager.StartQuickMapping(connectionsPairId, typesPairId, commitChanges);
            }
            finally
            {
                log.Debug("}");
            }
        }

        public bool CanStartCachedMappingRun(Guid connectionsPairId, Guid typesPairId, Guid connectionId)
        {
            log.Debug("{");
            try
            {
                throw new NotImplementedException();
            }
            finally
            {
                log.Debug("}");
            }
        }

        public long StartUnmappingRun(Guid connectionsPairId, Guid typesPairId)
        {
            log.Debug("{");
            try
            {
                return Managers.ExecutionManager.StartUnmapping(connectionsPairId, typesPairId);
            }
            finally
            {
                log.Debug("}");
            }
        }

        public void StopMappingRun(long runId)
        {
            log.Debug("{");
            try
            {
                Managers.ExecutionManager.StopMappingRun(runId);
            }
            finally
            {
                log.Debug("}");
            }
        }

        public void CommitMappingRun(long runId)
        {
            log.Debug("{");
            try
            {
                Managers.ExecutionManager.CommitMappingRun(runId);
            }
            finally
            {
                log.Debug("}");
            }
        }

        public void SaveManualMappingOperation(long mappingRunId, IMappingOperation operation)
        {
            log.Debug("{");
            try
            {
                Managers.ManualMappingManager.SaveManualMappingOperation(mappingRunId, operation);
            }
            finally
            {
                log.Debug("}");
            }
        }

        public void UndoMappingOperation(long mappingRunId, IMappingOperation operation)
        {
            log.Debug("{");
            try
            {
                Managers.ManualMappingManager.UndoMappingOperation(mappingRunId, operation);
            }
            finally
            {
                log.Debug("}");
            }
        }

        /// <summary>
        /// Finds the object mapped to sourceObject in the other connection of a linked pair, using
        /// only stored data: the connector spaces and the mapping storage, never the connectors. It
        /// returns null when the sub-storage or a connector space is missing, when the source is
        /// not in its space, or when there is no mapping.
        /// </summary>
        public SystemEntry GetMappedObject(Guid connectionsPairId, Guid typesPairId, SystemEntry sourceObject, Guid sourceConnectionId)
        {
            log.Debug("{");
            if (log.IsDebugEnabled)
            {
                log.Debug("connectionsPairId: {0}", connectionsPairId);
                log.Debug("typesPairId: {0}", typesPairId);
                log.Debug("sourceConnectionId: {0}", sourceConnectionId);
                log.Debug("sourceObject: {0}", sourceObject.GetXmlRepresentation());
            }
            try
            {
                LinkedConnectionsPair connectionsPair = GetLinkedConnectionsPairById(connectionsPairId);
                LinkedObjectTypesPair typesPair;
                if (connectionsPair == null || !connectionsPair.LinkedObjectTypePairs.TryGetValue(typesPairId, out typesPair))
                {
                    throw new QcServiceException(ErrorStrings.CanNotObtainLinkedConnectionPair);
                }
                // The target is the member of the pair that is not the source. An id matching
                // neither member is treated as Connection2, so it resolves to Connection1 as the
                // target.
                Guid targetConnectionId = connectionsPair.Connection1Id == sourceConnectionId
                                              ? connectionsPair.Connection2Id
                                              : connectionsPair.Connection1Id;
                // Both object types come from the type pair indexed by connection id, so the
                // source id must belong to the pair.
                string targetObjectType = typesPair.ObjectType[targetConnectionId];
                string sourceObjectType = typesPair.ObjectType[sourceConnectionId];

                Connection sourceConnection = ConfigManagers.ConnectionConfigManager.GetConnectionById(sourceConnectionId);
                if (sourceConnection == null)
                {
                    throw new QcServiceException(ErrorStrings.CanNotObtainSourceConnection);
                }

                // The anchor here is built from the caller's object as given, without reimporting
                // it. Its unique-id attributes must therefore already be filled in.
                Guid sourceAnchor = AnchorBuilder.CreateAnchor(sourceObject, sourceConnection.UniqueIdAttributes);

                IMappingSubStorage mappingSubStorage;
                if (!DbManagers.MappingStorageManager.TryGetMappingSubStorage(connectionsPairId, typesPairId, out mappingSubStorage))
                {
                    log.Debug("Mapping sub storage not exists.");
                    return null;
                }

                IConnectorSpace sourceConnectorSpace = DbManagers.ConnectorSpaceManager.GetConnectorSpace(sourceConnectionId, false);

                if (sourceConnectorSpace == null)
                {
                    log.Debug("Source connector space not exists.");
                    return null;
                }

                // The source must be present in its connector space under the pair's object type.
                // A mapping entry alone is not enough to return a target.
                if (null == sourceConnectorSpace.GetObject(sourceAnchor, sourceObjectType))
                {
                    log.Debug("Source object not found in connector space.");
                    return null;
                }

                IConnectorSpace targetConnectorSpace = DbManagers.ConnectorSpaceManager.GetConnectorSpace(targetConnectionId, false);
                if (targetConnectorSpace == null)
                {
                    log.Debug("Traget connector space not exists.");
                    return null;
                }

                MappingData mappingData = mappingSubStorage.GetMappingDataFor(sourceConnectionId, sourceAnchor);

                if (null != mappingData)
                {
                    Guid targetAnchor = mappingData.Anchor[targetConnectionId];
                    return targetConnectorSpace.GetObject(targetAnchor, targetObjectType);
                }

                return null;
            }
            finally
            {
                log.Debug("}");
            }
        }

        // =========== Clear Sync History process ===========

        public ClearSyncHistoryConfiguration GetScheduleClearSyncHistoryConfig()
        {
            return ClearSyncHistoryManager.GetScheduleClearSyncHistoryConfig();
        }

        public void SaveScheduleClearSyncHistoryConfig(ClearSyncHistoryConfiguration configuration)
        {
            ClearSyncHistoryManager.SaveScheduleClearSyncHistoryConfig(configuration);
        }

        // =========== Connectors ===========
        public List<QcConnectorInfo> EnumerateConnectors()
        {
            log.Debug("{");
            log.Debug("EnumerateConnectors()");
            try
            {
                List<QcConnectorInfo> result = new List<QcConnectorInfo>();
                // The provider's connector infos are copied into a new list for the caller.
                foreach (QcConnectorInfo info in Providers.LocalConnectorProvider.GetConnectorInfos())
                {
                    result.Add(info);
                }

                return result;
            }
            finally
            {
                log.Debug("}");
            }
        }

        public IEnumerable<Torritix.QuickConnect.ServiceModel.Internal.ConnectionLicenseInformation> GetLicenseInformation()
        {
            log.Debug("{");
            try
            {
                return Managers.LicenseManager.GetLicenseInformation().ToArray();
            }
            finally
            {
                log.Debug("}");
            }
        }

        /// <summary>
        /// The rules are keyed by their Id, so two rules with the same Id make Add throw.
        /// </summary>
        public Dictionary<Guid, PasswordSynchronizationRule> GetPasswordSynchronizationRules()
        {
            Dictionary<Guid, PasswordSynchronizationRule> rules = new Dictionary<Guid, PasswordSynchronizationRule>();
            foreach (var item in PasswordConfigurationManager.ReadPasswordSynchRules())
            {
                rules.Add(item.Id, item);
            }
            return rules;
        }

        public void SavePasswordSynchronizationRule(PasswordSynchronizationRule rule)
        {
            PasswordConfigurationManager.SavePasswordSynchRule(rule);
        }

        public void DeletePasswordSynchronizationRule(Guid ruleId)
        {
            PasswordConfigurationManager.DeletePasswordSynchRule(ruleId);
        }

        public ExtensionInfo[] EnumerateExtensions()
        {
            return ExtensionsManager.ExtensionAdapters.Select(o => new ExtensionInfo()
            {
                Description = o.Description,
                ExtensionUsage = o.ExtensionUsage,
                Id = o.Id,
                Name = o.Name
            }).ToArray();
        }

        /// <summary>
        /// Any failure while creating the provider or finding the connector is returned as its
        /// message and is not thrown. An empty string means the settings resolved to a known
        /// connector.
        /// </summary>
        public string CheckRemoteConnectorSettings(Connection connection)
        {
            try
            {
                var connectorProvider = Providers.ConnectorProvidersFactory.CreateConnectorProvider(connection);
                var connectorInfo = connectorProvider.GetConnectorInfoById(connection.ConnectorId);

                if (null == connectorInfo)
                {
                    throw new ApplicationException("Can't find connector '" + connection.ConnectorId + "'");
                }
            }
            catch (System.Exception ex)
            {
                return ex.Message;
            }

            return String.Empty;
        }

#if QC53_CONTRACTS
        #region QC53CompatibleServices

        /// <summary>
        /// The explicit implementations below serve older clients. Each one converts the incoming
        /// data to the current model, calls the matching public method and converts the result back
        /// to the older format.
        /// </summary>
        string JalneBex.ServiceModel.IQcService.CheckRemoteConnectorSettings(JalneBex.Common.Configuration.Connection connection)
        {
            return this.CheckRemoteConnectorSettings(
                QC53Compatibility.QC53DataTransformation.ConvertFrom53(connection));
        }

        JalneBex.Common.Configuration.Connection[] JalneBex.ServiceModel.IQcService.EnumerateConnections()
        {
            return this.EnumerateConnections().Select(
                con => QC53Compatibility.QC53DataTransformation.ConvertTo53(con)
                ).ToArray();
        }

        List<JalneBex.ServiceModel.ConnectorInfo> JalneBex.ServiceModel.IQcService.EnumerateConnectors()
        {
            return this.EnumerateConnectors().Select(
                con => QC53Compatibility.QC53DataTransformation.ConvertTo53(con)
                ).ToList();
        }

        JalneBex.ServiceModel.ExtensionInfo[] JalneBex.ServiceModel.IQcService.EnumerateExtensions()
        {
            return this.EnumerateExtensions().Select(
                e => new JalneBex.ServiceModel.ExtensionInfo { Id = e.Id, Name = e.Name, Description = e.Description }
                ).ToArray();
        }

        JalneBex.Common.Configuration.LinkedConnectionsPair[] JalneBex.ServiceModel.IQcService.EnumerateLinkedConnectionsPairs()
        {
            return this.EnumerateLinkedConnectionsPairs().Select(
                con => QC53Compatibility.QC53DataTransformation.ConvertTo53(con)
                ).ToArray();
        }

        JalneBex.ServiceModel.EmailConfig[] JalneBex.ServiceModel.IQcService.EnumerateMailConfigs()
        {
            return this.EnumerateMailConfigs().Select(
                con => QC53Compatibility.QC53DataTransformation.ConvertTo53(con)
                ).ToArray();
        }

        JalneBex.Common.Configuration.Workflow[] JalneBex.ServiceModel.IQcService.EnumerateWorkflows()
        {
            return this.EnumerateWorkflows().Select(
                w => QC53Compatibility.QC53DataTransformation.ConvertTo53(w)
                ).ToArray();
        }

        JalneBex.Scheduling.MappingScheduleConfiguration[] JalneBex.ServiceModel.IQcService.GetAllMappingSchedules()
        {
            return this.GetAllMappingSchedules().Select(
                o => QC53Compatibility.QC53DataTransformation.ConvertTo53(o)).ToArray();
        }

        JalneBex.Scheduling.WorkflowScheduleConfiguration[] JalneBex.ServiceModel.IQcService.GetAllWorkflowSchedules()
        {
            return this.GetAllWorkflowSchedules().Select(
                o => QC53Compatibility.QC53DataTransformation.ConvertTo53(o)).ToArray();
        }

        JalneBex.Common.Configuration.Connection JalneBex.ServiceModel.IQcService.GetConnectionById(Guid id)
        {
            return QC53Compatibility.QC53DataTransformation.ConvertTo53(this.GetConnectionById(id));
        }

        JalneBex.Common.Configuration.Connection[] JalneBex.ServiceModel.IQcService.GetConnectionsByNameFilter(string nameFilter)
        {
            return this.GetConnectionsByNameFilter(nameFilter).Select(
                con => QC53Compatibility.QC53DataTransformation.ConvertTo53(con)
                ).ToArray();
        }

        IEnumerable<JalneBex.ServiceModel.ConnectionLicenseInformation> JalneBex.ServiceModel.IQcService.GetLicenseInformation()
        {
            // Each item is converted as the caller enumerates it. The inner call has already made
            // an array.
            return this.GetLicenseInformation()
                .Select(con => QC53Compatibility.QC53DataTransformation.ConvertTo53(con)
                );
        }

        JalneBex.Common.Configuration.LinkedConnectionsPair JalneBex.ServiceModel.IQcService.GetLinkedConnectionsPairById(Guid id)
        {
            return QC53Compatibility.QC53DataTransformation.ConvertTo53(this.GetLinkedConnectionsPairById(id));
        }

        JalneBex.ConnectorModel.SystemEntry JalneBex.ServiceModel.IQcService.GetMappedObject(Guid connectionsPairId, Guid typesPairId, JalneBex.ConnectorModel.SystemEntry sourceObject, Guid sourceConnectionId)
        {
            return QC53Compatibility.QC53DataTransformation.ConvertTo53(
                this.GetMappedObject(
                    connectionsPairId,
                    typesPairId,
                    QC53Compatibility.QC53DataTransformation.ConvertFrom53(sourceObject),
                    sourceConnectionId));
        }

        JalneBex.Scheduling.MappingScheduleConfiguration JalneBex.ServiceModel.IQcService.GetMappingSchedule(Guid connectionsPairId, Guid typesPairId)
        {
            return QC53Compatibility.QC53DataTransformation.ConvertTo53(this.GetMappingSchedule(connectionsPairId, typesPairId));
        }

        Dictionary<Guid, JalneBex.Common.Configuration.PasswordSynchronizationRule> JalneBex.ServiceModel.IQcService.GetPasswordSynchronizationRules()
        {
            // The dictionary is rebuilt from the converted rules, keyed by each converted rule's
            // Id.
            return this.GetPasswordSynchronizationRules().Values
                .Select(rule => QC53Compatibility.QC53DataTransformation.ConvertTo53(rule))
                .ToDictionary(rule => rule.Id);
        }

        JalneBex.Scheduling.ClearSyncHistoryConfiguration JalneBex.ServiceModel.IQcService.GetScheduleClearSyncHistoryConfig()
        {
            return QC53Compatibility.QC53DataTransformation.ConvertTo53(this.GetScheduleClearSyncHistoryConfig());
        }

        JalneBex.Common.Configuration.Workflow JalneBex.ServiceModel.IQcService.GetWorkflowById(Guid id)
        {
            return QC53Compatibility.QC53DataTransformation.ConvertTo53(this.GetWorkflowById(id));
        }

        JalneBex.Scheduling.WorkflowScheduleConfiguration JalneBex.ServiceModel.IQcService.GetWorkflowSchedule(Guid workflowId)
        {
            return QC53Compatibility.QC53DataTransformation.ConvertTo53(this.GetWorkflowSchedule(workflowId));
        }

        JalneBex.Common.Configuration.Workflow[] JalneBex.ServiceModel.IQcService.GetWorkflowsByNameFilter(string nameFilter)
        {
            return this.GetWorkflowsByNameFilter(nameFilter).Select(
                con => QC53Compatibility.QC53DataTransformation.ConvertTo53(con)
                ).ToArray();
        }

        JalneBex.ConnectorModel.SystemEntry JalneBex.ServiceModel.IQcService.RunWorkflowStepWithObject(Guid workflowId, Guid workflowStepId, JalneBex.ConnectorModel.SystemEntry sourceObject)
        {
            return QC53Compatibility.QC53DataTransformation.ConvertTo53(
                this.RunWorkflowStepWithObject(
                    workflowId,
                    workflowStepId,
                    QC53Compatibility.QC53DataTransformation.ConvertFrom53(sourceObject)));
        }

        void JalneBex.ServiceModel.IQcService.SaveConnection(JalneBex.Common.Configuration.Connection connection)
        {
            this.SaveConnection(QC53Compatibility.QC53DataTransformation.ConvertFrom53(connection));
        }

        void JalneBex.ServiceModel.IQcService.SaveLinkedConnectionsPair(JalneBex.Common.Configuration.LinkedConnectionsPair mappingConfig)
        {
            this.SaveLinkedConnectionsPair(QC53Compatibility.QC53DataTransformation.ConvertFrom53(mappingConfig));
        }

        void JalneBex.ServiceModel.IQcService.SaveMailConfig(JalneBex.ServiceModel.EmailConfig config)
        {
            this.SaveMailConfig(QC53Compatibility.QC53DataTransformation.ConvertFrom53(config));
        }

        void JalneBex.ServiceModel.IQcService.SaveManualMappingOperation(long mappingRunId, JalneBex.Common.Operations.IMappingOperation operation)
        {
            this.SaveManualMappingOperation(mappingRunId,
                QC53Compatibility.QC53DataTransformation.ConvertFrom53(operation));
        }

        void JalneBex.ServiceModel.IQcService.SaveMappingSchedule(JalneBex.Scheduling.MappingScheduleConfiguration scheduleConfig)
        {
            this.SaveMappingSchedule(QC53Compatibility.QC53DataTransformation.ConvertFrom53(scheduleConfig));
        }

        void JalneBex.ServiceModel.IQcService.SavePasswordSynchronizationRule(JalneBex.Common.Configuration.PasswordSynchronizationRule rule)
        {
            this.SavePasswordSynchronizationRule(QC53Compatibility.QC53DataTransformation.ConvertFrom53(rule));
        }

        void JalneBex.ServiceModel.IQcService.SaveScheduleClearSyncHistoryConfig(JalneBex.Scheduling.ClearSyncHistoryConfiguration configuration)
        {
            this.SaveScheduleClearSyncHistoryConfig(QC53Compatibility.QC53DataTransformation.ConvertFrom53(configuration));
        }

        void JalneBex.ServiceModel.IQcService.SaveWorkflow(JalneBex.Common.Configuration.Workflow workflow)
        {
            this.SaveWorkflow(QC53Compatibility.QC53DataTransformation.ConvertFrom53(workflow));
        }

        void JalneBex.ServiceModel.IQcService.SaveWorkflowSchedule(JalneBex.Scheduling.WorkflowScheduleConfiguration scheduleConfig)
        {
            this.SaveWorkflowSchedule(QC53Compatibility.QC53DataTransformation.ConvertFrom53(scheduleConfig));
        }

        void JalneBex.ServiceModel.IQcService.UndoMappingOperation(long mappingRunId, JalneBex.Common.Operations.IMappingOperation operation)
        {
            this.UndoMappingOperation(mappingRunId,
                QC53Compatibility.QC53DataTransformation.ConvertFrom53(operation));
        }

        #endregion
#endif

        /// <summary>
        /// Gives the calculator contexts a view limited to the attributes that the configuration
        /// uses for one connection. Both interfaces go through the shared used-attribute cache.
        /// </summary>
        private class UsedSchemaProvider : IUsedAttributesProvider, ISchemaProvider
        {
            private readonly UsedAttributesCache usedAttributesCache;
            private readonly Connection connection;
            private readonly QcConnectorInfo connectorConfig;

            public UsedSchemaProvider(UsedAttributesCache usedAttributesCache, Connection connection, QcConnectorInfo connectorConfig)
            {
                this.usedAttributesCache = usedAttributesCache;
                this.connection = connection;
                this.connectorConfig = connectorConfig;
            }

            #region ISchemaProvider Members

            /// <summary>
            /// Returns the schema of only the used attributes for the object type, not the
            /// connector's full schema.
            /// </summary>
            public AttributeSchemaCollection GetAttributes(string objectType)
            {
                return usedAttributesCache.GetUsedAttributes(objectType, connection, connectorConfig).UsedAttributesSchema;
            }

            #endregion

            #region IUsedAttributesProvider Members


            /// <summary>
            /// Returns the attribute names that the connector should import for the object type.
            /// </summary>
            public UnifiedConnectorModel.QcAttributeNameCollection GetAttributesToLoad(string objectType)
            {
                return usedAttributesCache.GetUsedAttributes(objectType, connection, connectorConfig).AttributesForImport;
            }

            #endregion
        }
    }
}
