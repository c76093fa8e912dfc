/*
 * Turns notifications from workflow runs, mapping runs, the service lifecycle, the password
 * components and sync-history clearing into typed Windows event log entries written through
 * LogProviders.QCEventLog. Each public handler has an event-handler signature, so it can be
 * subscribed directly to the matching event. A handler picks an EventLogEntryType from the stage,
 * the error counters or whether an error message is present, gathers names, object types and
 * counts, and calls one specific Write...Event method. Private helpers build the shared
 * parameters: a text list of steps, attribute-detail dictionaries, labels that depend on the
 * step's sync type, and summary counts through ExecutionSummary. During service initialization the
 * code also test-opens two configured SQL connections and records each outcome.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Torritix.QuickConnect.ServerCommon;
using System.Data.SqlClient;
using System.Data.Common;
using Torritix.QuickConnect.EventLogging;
using static Torritix.QuickConnect.EventLogging.LogProviders;
using Torritix.QuickConnect.QcPasswordService.StatusManager;
using NLog;
using Torritix.QuickConnect.QcProjects.DBConnection;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.Server.SyncHistory;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.Server.Execution.WorkflowExecution;
using Torritix.QuickConnect.Server.Execution.MappingExecution;

namespace Torritix.QuickConnect.Server
{
    /// <summary>
    /// Holds no instance state; the only field is the static logger, so the handlers never depend
    /// on the order of earlier calls and one instance can serve every subscribed event.
    /// </summary>
    internal class EventLogManager : IEventLogManager
    {
        #region Data

        /// <summary>
        /// NLog logger named after this class. It receives exceptions that some handlers swallow,
        /// warnings for unsupported mapping types, debug notes for attribute types left out of
        /// details, and the outcome of each SQL connection test.
        /// </summary>
        private static Logger log = LogManager.GetCurrentClassLogger();

        #endregion


        #region Implementation

        /// <summary>
        /// Dispatches a workflow progress notification by workflow stage. Started, Finished, Failed
        /// and InProgress are handled and any other stage writes nothing. There is no try/catch
        /// here, so an exception from a writer or helper propagates to whoever raised the event.
        /// </summary>
        public void WorkflowsExecutionProgressHandler(object sender, WorkflowExecutionProgressEventArgs eventArgs)
        {
            WorkflowStatus status = eventArgs.Status;
            long runId = status.RunId;
            Workflow workflowConfig = eventArgs.WorkflowConfig;
            ExecutionMode mode = status.Mode;
            // Placeholder passed as the filter argument of every workflow and step entry written
            // from this handler.
            const string filter = "-";

            switch (status.Stage)
            {
                case ExecutionStage.Started:
                    // Test-mode runs write no start entry. The failure case does not
                    // check the mode, so test-mode runs can still log failures.
                    if (mode != ExecutionMode.TestMode)
                        LogProviders.QCEventLog.WriteWorkflowExecutionStartedEvent(CategoryIds.Ui, EventLogEntryType.Information, workflowConfig.Name, runId, filter);
                    break;
                case ExecutionStage.Finished:
                    // Test-mode runs (awaiting commit) write no summary here. Failures are logged in every mode.
                    if (mode != ExecutionMode.TestMode)
                    {
                        // A run counts as "with errors" if any single step has an error counter.
                        // It is then logged as a Warning, not a SuccessAudit. Only the Error and
                        // Failed stage produces an Error entry.
                        bool hasErrors = eventArgs.Status.StepStatuses.Any(stepStatus => QcCounterCollectionUtils.HasErrorCounters(stepStatus.Counters));
                        EventLogEntryType entryType = hasErrors ? EventLogEntryType.Warning : EventLogEntryType.SuccessAudit;
                        // Builds one text line per step status, for example "\nStep Id: [id], Step
                        // name: [Copy], Errors: [4]", and passes it as one parameter of the
                        // summary entry.
                        string stepStatuses = BuildListOfStepsParameter(workflowConfig, status.StepStatuses);
                        LogProviders.QCEventLog.WriteWorkflowExecutionSummaryEvent(CategoryIds.Ui, entryType, workflowConfig.Name, runId, filter, stepStatuses);
                    }

                    break;
                // Uses the Error entry type in every mode and carries the step list together with
                // the workflow's ErrorMessage.
                case ExecutionStage.Failed:
                    string stepStatusesStr = BuildListOfStepsParameter(workflowConfig, status.StepStatuses);
                    LogProviders.QCEventLog.WriteWorkflowExecutionFailedEvent(CategoryIds.Ui, EventLogEntryType.Error, workflowConfig.Name, runId, filter, stepStatusesStr, status.ErrorMessage);
                    break;
                case ExecutionStage.InProgress:
                    // Per-step entries come only from the InProgress stage of the workflow,
                    // using the step status that is current at that point.
                    ProcessStepExecution(workflowConfig, runId, mode, status.CurrentStepStatus);
                    break;
                // Stages outside the four cases above produce no entry.
                default:
                    return;
            }
        }

        /// <summary>
        /// Writes one entry per operation result of a workflow step. For Updating, Provisioning and
        /// Deprovisioning, a failed result gives an Error entry that includes the error message,
        /// and a successful one gives a SuccessAudit entry. Any other operation type matches no
        /// case and writes nothing.
        /// </summary>
        public void WorkflowsOperationsHandler(object sender, WorkflowOperationEventArgs eventArgs)
        {
            IOperationResult operationResult = eventArgs.CurrentOperationResult;
            long runId = eventArgs.RunId;

            // The anchor parameters of every entry written by this handler receive this empty
            // string; the objects are described through their attribute dictionaries.
            string targetObjectAnchorString = string.Empty;
            SystemEntry targetSystemEntry = operationResult.Operation.TargetObject;
            // GetObjectDetails returns null when the operation has no target object, and that null
            // is passed on to the writer unchanged.
            IDictionary<string, string> targetDetais = GetObjectDetails(operationResult.Operation.TargetObject);
            // Object types and connection names come from the step run configuration, not from the
            // entries, so they have a value even when an entry is null.
            string targetObjectType = eventArgs.CurrentStepRunConfiguration.StepConfig.TargetObjectType;
            string targetConnectedSystemName = eventArgs.CurrentStepRunConfiguration.TargetConnection.Name;

            string sourceObjectAnchorString = string.Empty;
            SystemEntry sourceSystemEntry = operationResult.Operation.SourceObject;
            IDictionary<string, string> sourceDetails = GetObjectDetails(operationResult.Operation.SourceObject);
            string sourceObjectType = eventArgs.CurrentStepRunConfiguration.StepConfig.SourceObjectType;
            string sourceConnectedSystemName = eventArgs.CurrentStepRunConfiguration.SourceConnection.Name;

            bool isFailed = operationResult.IsFailed;
            string errorMessage = operationResult.ErrorMessage;

            // Each branch has the same argument layout: run id, then source connection, anchor,
            // type and details, then the same four for the target; failed variants add the error
            // message.
            switch (eventArgs.CurrentOperationResult.Operation.Type)
            {
                case OperationType.Updating:
                    if (isFailed)
                    {
                        LogProviders.QCEventLog.WriteObjectUpdateFailedEvent(CategoryIds.Ui, EventLogEntryType.Error, runId,
                                                        sourceConnectedSystemName, sourceObjectAnchorString,
                                                        sourceObjectType, sourceDetails,
                                                        targetConnectedSystemName, targetObjectAnchorString,
                                                        targetObjectType, targetDetais, errorMessage);
                    }
                    else
                    {
                        LogProviders.QCEventLog.WriteObjectUpdatedEvent(CategoryIds.Ui, EventLogEntryType.SuccessAudit, runId,
                                               sourceConnectedSystemName, sourceObjectAnchorString,
                                               sourceObjectType, sourceDetails,
                                               targetConnectedSystemName, targetObjectAnchorString,
                                               targetObjectType, targetDetais);
                    }

                    break;
                case OperationType.Provisioning:
                    if (isFailed)
                    {
                        LogProviders.QCEventLog.WriteObjectProvisionFailedEvent(CategoryIds.Ui, EventLogEntryType.Error, runId,
                                                        sourceConnectedSystemName, sourceObjectAnchorString,
                                                        sourceObjectType, sourceDetails,
                                                        targetConnectedSystemName, targetObjectAnchorString,
                                                        targetObjectType, targetDetais, errorMessage);
                    }
                    else
                    {
                        LogProviders.QCEventLog.WriteObjectProvisionedEvent(CategoryIds.Ui, EventLogEntryType.SuccessAudit, runId,
                                               sourceConnectedSystemName, sourceObjectAnchorString,
                                               sourceObjectType, sourceDetails,
                                               targetConnectedSystemName, targetObjectAnchorString,
                                               targetObjectType, targetDetais);
                    }

                    break;
                case OperationType.Deprovisioning:
                    if (isFailed)
                    {
                        LogProviders.QCEventLog.WriteObjectDeprovisionFailedEvent(CategoryIds.Ui, EventLogEntryType.Error, runId,
                                                        sourceConnectedSystemName, sourceObjectAnchorString,
                                                        sourceObjectType, sourceDetails,
                                                        targetConnectedSystemName, targetObjectAnchorString,
                                                        targetObjectType, targetDetais, errorMessage);
                    }
                    else
                    {
                        LogProviders.QCEventLog.WriteObjectDeprovisionedEvent(CategoryIds.Ui, EventLogEntryType.SuccessAudit, runId,
                                               sourceConnectedSystemName, sourceObjectAnchorString,
                                               sourceObjectType, sourceDetails,
                                               targetConnectedSystemName, targetObjectAnchorString,
                                               targetObjectType, targetDetais);
                    }

                    break;
            }
        }

        /// <summary>
        /// Resolves the connection names from the step run configuration and the connection ids
        /// from the step's own configuration, then leaves all entry writing to
        /// WriteMappingOperationEvent, which MappingsMappingOperationsHandler shares.
        /// </summary>
        public void WorkflowsMappingOperationsHandler(object sender, WorkflowMappingOperationEventArgs eventArgs)
        {
            WorkflowStep step = eventArgs.CurrentStepRunConfiguration.StepConfig;
            string targetConnectedSystemName = eventArgs.CurrentStepRunConfiguration.TargetConnection.Name;
            string sourceConnectedSystemName = eventArgs.CurrentStepRunConfiguration.SourceConnection.Name;

            WriteMappingOperationEvent(eventArgs.RunId,
                targetConnectedSystemName, sourceConnectedSystemName,
                step.TargetConnectionId, step.SourceConnectionId,
                eventArgs.CurrentOperationResult);
        }

        /// <summary>
        /// Counterpart of the workflow progress handler for stand-alone mapping runs. Connection
        /// names and object types are looked up on the status by connection id. Only Started,
        /// Finished and Failed produce entries; there is no InProgress or default branch, so any
        /// other stage writes nothing.
        /// </summary>
        public void MappingsExecutionProgressHandler(object sender, MappingExecutionProgressEventArgs eventArgs)
        {
            MappingStatus mappingStatus = eventArgs.Status;
            long runId = mappingStatus.RunId;
            ExecutionMode mode = mappingStatus.Mode;

            switch (eventArgs.Status.Stage)
            {
                case ExecutionStage.Started:
                    if (mode != ExecutionMode.TestMode)
                    {
                        // The trailing "-" fills the filter parameter in the same way as the
                        // workflow entries.
                        LogProviders.QCEventLog.WriteMappingExecutionStartedEvent(CategoryIds.Ui, EventLogEntryType.Information, runId,
                            mappingStatus.ConnectionName(mappingStatus.Connection1Id),
                            mappingStatus.ObjectType(mappingStatus.Connection1Id),
                            mappingStatus.ConnectionName(mappingStatus.Connection2Id),
                            mappingStatus.ObjectType(mappingStatus.Connection2Id),
                            "-");
                    }

                    break;
                case ExecutionStage.Finished:
                    if (mode != ExecutionMode.TestMode)
                    {
                        // Checks the mapping's own counter collection directly, whereas the
                        // workflow summary checks every step's counters.
                        bool hasErrors = QcCounterCollectionUtils.HasErrorCounters(mappingStatus.Counters);
                        EventLogEntryType entryType = hasErrors ? EventLogEntryType.Warning : EventLogEntryType.SuccessAudit;

                        string connection1Name = mappingStatus.ConnectionName(mappingStatus.Connection1Id);
                        string objectType1 = mappingStatus.ObjectType(mappingStatus.Connection1Id);
                        string connection2Name = mappingStatus.ConnectionName(mappingStatus.Connection2Id);
                        string objectType2 = mappingStatus.ObjectType(mappingStatus.Connection2Id);

                        // Connection1Id takes the first constructor position, the one step
                        // summaries give to the source connection, so the "Source" counts describe
                        // connection 1 and the "Target" counts describe connection 2.
                        ExecutionSummary executionResult = new ExecutionSummary(mappingStatus.Connection1Id,
                                                                                mappingStatus.Connection2Id,
                                                                                mappingStatus.Counters);

                        LogProviders.QCEventLog.WriteMappingExecutionSummaryEvent(CategoryIds.Ui, entryType, runId,
                            connection1Name, objectType1, connection2Name, objectType2,
                            executionResult.ProcessedSourceObjectsCount, executionResult.NotMeetingScopeConditionsSourceObjectsCount,
                            executionResult.ProcessedTargetObjectsCount, executionResult.NotMeetingScopeConditionsTargetObjectsCount,
                            executionResult.MappedSourceObjectsCount, executionResult.MappedTargetObjectsCount,
                            executionResult.ToMapSourceObjectsCount, executionResult.SourceAmbiguityCount,
                            executionResult.ToMapTargetObjectsCount, executionResult.TargetAmbiguityCount,
                            executionResult.ToUnmapSourceObjectsCount, executionResult.ToUnmapTargetObjectsCount,
                            executionResult.NotMappedSourceObjectsCount, executionResult.NotMappedTargetObjectsCount,
                            executionResult.MappedInThisRunSourceObjectsCount, executionResult.MappedInThisRunTargetObjectsCount,
                            executionResult.UnmappedInThisRunSourceObjectsCount, executionResult.UnmappedInThisRunTargetObjectsCount);
                    }

                    break;
                // Not guarded by the mode check, so test-mode mapping runs also write a failure
                // entry, with the same counts as the summary plus the error message.
                case ExecutionStage.Failed:

                    string connection1NameFailed = mappingStatus.ConnectionName(mappingStatus.Connection1Id);
                    string objectType1Failed = mappingStatus.ObjectType(mappingStatus.Connection1Id);
                    string connection2NameFailed = mappingStatus.ConnectionName(mappingStatus.Connection2Id);
                    string objectType2Failed = mappingStatus.ObjectType(mappingStatus.Connection2Id);

                    ExecutionSummary executionResultFailed = new ExecutionSummary(mappingStatus.Connection1Id,
                                                                                  mappingStatus.Connection2Id,
                                                                                  mappingStatus.Counters);

                    LogProviders.QCEventLog.WriteMappingExecutionFailedEvent(CategoryIds.Ui, EventLogEntryType.Error, runId,
                            connection1NameFailed, objectType1Failed, connection2NameFailed, objectType2Failed,
                            executionResultFailed.ProcessedSourceObjectsCount, executionResultFailed.NotMeetingScopeConditionsSourceObjectsCount,
                            executionResultFailed.ProcessedTargetObjectsCount, executionResultFailed.NotMeetingScopeConditionsTargetObjectsCount,
                            executionResultFailed.MappedSourceObjectsCount, executionResultFailed.MappedTargetObjectsCount,
                            executionResultFailed.ToMapSourceObjectsCount, executionResultFailed.SourceAmbiguityCount,
                            executionResultFailed.ToMapTargetObjectsCount, executionResultFailed.TargetAmbiguityCount,
                            executionResultFailed.ToUnmapSourceObjectsCount, executionResultFailed.ToUnmapTargetObjectsCount,
                            executionResultFailed.NotMappedSourceObjectsCount, executionResultFailed.NotMappedTargetObjectsCount,
                            executionResultFailed.MappedInThisRunSourceObjectsCount, executionResultFailed.MappedInThisRunTargetObjectsCount,
                            executionResultFailed.UnmappedInThisRunSourceObjectsCount, executionResultFailed.UnmappedInThisRunTargetObjectsCount,
                            mappingStatus.ErrorMessage);

                    break;
            }
        }

        /// <summary>
        /// Connection 1 of the linked types pair is treated as the source and connection 2 as the
        /// target; their names come from the run configuration's Connection lookup.
        /// </summary>
        public void MappingsMappingOperationsHandler(object sender, MappingMappingOperationEventArgs eventArgs)
        {
            Guid sourceConnectionId = eventArgs.RunConfiguration.LinkedTypesPairConfiguration.Connection1Id;
            Guid targetConnectionId = eventArgs.RunConfiguration.LinkedTypesPairConfiguration.Connection2Id;

            string sourceConnectedSystemName = eventArgs.RunConfiguration.Connection(sourceConnectionId).Name;
            string targetConnectedSystemName = eventArgs.RunConfiguration.Connection(targetConnectionId).Name;

            // Arguments follow WriteMappingOperationEvent's order, which puts the target name and
            // id before the source ones.
            WriteMappingOperationEvent(eventArgs.RunId, targetConnectedSystemName, sourceConnectedSystemName, targetConnectionId, sourceConnectionId, eventArgs.CurrentOperationResult);
        }

        /// <summary>
        /// Writes service lifecycle entries. The environment values are read before the try block
        /// for every stage, although only Started and StartingFailed pass them on. Exceptions
        /// raised inside the try block are logged and do not reach the code that raised the event.
        /// </summary>
        public void ServiceExecutionProgress(object sender, ServiceExecutionEventArgs eventArgs)
        {
            // Product version, OS platform, OS version string and the account the process runs
            // under appear in both the start entry and the start-failure entry.
            string productVersionStr = SolutionWideGlobals.ProductVersionWithBuildAndRevisionNumber;
            string osVersionPlatform = Environment.OSVersion.Platform.ToString();
            string osVersionString = Environment.OSVersion.VersionString;
            string userName = Environment.UserName;

            try
            {
                ServiceExecutionStage executionStage = eventArgs.ExecutionStage;

                switch (executionStage)
                {
                    // Writes no entry of its own; TestSQLConnection writes one connected or failed
                    // entry per database it tries.
                    case ServiceExecutionStage.Initializing:
                        TestSQLConnection();
                        break;

                    case ServiceExecutionStage.Started:
                        LogProviders.QCEventLog.WriteServiceStartedEvent(CategoryIds.Ui, EventLogEntryType.Information, productVersionStr, osVersionPlatform, osVersionString, userName);
                        break;

                    case ServiceExecutionStage.Stopped:
                        LogProviders.QCEventLog.WriteServiceStoppedEvent(CategoryIds.Ui, EventLogEntryType.Information);
                        break;

                    // eventArgs.Message supplies the error text shown in the critical
                    // start-failure entry.
                    case ServiceExecutionStage.StartingFailed:
                        string errorMessage = eventArgs.Message;
                        LogProviders.QCEventLog.WriteCriticalErrorOnServiceStartOccurredEvent(CategoryIds.Ui, EventLogEntryType.Error, productVersionStr, osVersionPlatform, osVersionString, userName, errorMessage);
                        break;
                }
            }
            catch (Exception ex)
            {
                // A failure to write the entry is only recorded in the NLog log.
                log.ErrorException("Failed!", ex);
            }
        }

        /// <summary>
        /// A null Message means success and gives an Information entry, while any non-null Message,
        /// even an empty one, gives an Error entry. The nested switches cover only the Change and
        /// Set operations and the two entry types chosen above; any other operation writes nothing.
        /// </summary>
        public void PasswordManagerOperationProgress(object sender, PasswordManagerOperationEventArgs eventArgs)
        {
            PasswordOperation pwOperation = eventArgs.PasswordOperation;
            EventLogEntryType entryType = eventArgs.Message == null ? EventLogEntryType.Information : EventLogEntryType.Error;
            string targetConnectedSystem = eventArgs.TargetConnectedSystem;
            string targetObjectId = eventArgs.TargetObjectId;
            string targetObjectType = eventArgs.TargetObjectType;
            // Used only in the failure entries, so the success entries never carry details.
            string processingDetails = eventArgs.Message;

            try
            {
                switch (pwOperation)
                {
                    case PasswordOperation.Change:
                        switch (entryType)
                        {
                            case EventLogEntryType.Error:
                                LogProviders.QCEventLog.WriteUserPasswordChangeFailedEvent(CategoryIds.Application, entryType,
                                    targetConnectedSystem, targetObjectId, targetObjectType, processingDetails);
                                break;
                            case EventLogEntryType.Information:
                                LogProviders.QCEventLog.WriteUserPasswordChangedEvent(CategoryIds.Application, entryType,
                                    targetConnectedSystem, targetObjectId, targetObjectType);
                                break;
                        }
                        break;
                    case PasswordOperation.Set:
                        switch (entryType)
                        {
                            case EventLogEntryType.Error:
                                LogProviders.QCEventLog.WriteUserPasswordSetFailedEvent(CategoryIds.Application, entryType,
                                    targetConnectedSystem, targetObjectId, targetObjectType, processingDetails);
                                break;
                            case EventLogEntryType.Information:
                                LogProviders.QCEventLog.WriteUserPasswordSetEvent(CategoryIds.Application, entryType,
                                    targetConnectedSystem, targetObjectId, targetObjectType);
                                break;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                log.ErrorException("Failed!", ex);
            }
        }

        /// <summary>
        /// Logs the result of applying a password to a target object. A null Status.ErrorMessage
        /// gives an Information entry and anything else gives an Error entry. All values are read
        /// before the try block, so only exceptions thrown while writing are caught and logged.
        /// </summary>
        public void PasswordServiceOperationProgress(object sender, StatusEventArgs<ApplyRequestStatus> eventArgs)
        {
            EventLogEntryType entryType = eventArgs.Status.ErrorMessage == null ?
                EventLogEntryType.Information :
                EventLogEntryType.Error;
            string sourceConnectionId = eventArgs.Status.PasswordOperationEntry.SourceConnectionId.ToString();
            string sourceObjectId = eventArgs.Status.PasswordOperationEntry.SourceObjectId.ToString();
            string sourceObjectName = eventArgs.Status.PasswordOperationEntry.SourceObject.Name;
            string sourceObjectType = eventArgs.Status.PasswordOperationEntry.SourceObject.ObjectType;
            string targetConnectionId = eventArgs.Status.PasswordOperationEntry.TargetConnectionId.ToString();
            // Falls back to "-" when the context has no target connection, so the entry can still
            // be written.
            string targetConnectionName = eventArgs.Status.Context.TargetConnection != null ? eventArgs.Status.Context.TargetConnection.Name : "-";
            string targetObjectId = eventArgs.Status.PasswordOperationEntry.TargetObjectId.ToString();
            string targetObjectName = eventArgs.Status.PasswordOperationEntry.TargetObject.Name;
            string targetObjectType = eventArgs.Status.PasswordOperationEntry.TargetObject.ObjectType;
            // Shows the entry's retry count against the rule's limit; for example, 2 and 5 give "2
            // of 5".
            string retryConut = string.Format("{0} of {1}", eventArgs.Status.PasswordOperationEntry.RetryCount, eventArgs.Status.Context.Rule.RetryCount);
            string errorMessage = eventArgs.Status.ErrorMessage;

            try
            {
                if (entryType == EventLogEntryType.Error)
                {
                    LogProviders.QCEventLog.WriteObjectPasswordSetFailedEvent(CategoryIds.Application, entryType,
                                                        sourceConnectionId, sourceObjectId, sourceObjectName,
                                                        sourceObjectType, targetConnectionId, targetConnectionName,
                                                        targetObjectId, targetObjectName, targetObjectType, retryConut,
                                                        errorMessage);
                }
                else
                {
                    LogProviders.QCEventLog.WriteObjectPasswordSetEvent(CategoryIds.Application, entryType,
                                                        sourceConnectionId, sourceObjectId, sourceObjectName,
                                                        sourceObjectType, targetConnectionId, targetConnectionName,
                                                        targetObjectId, targetObjectName, targetObjectType, retryConut);
                }
            }
            catch (Exception ex)
            {
                log.ErrorException("Failed!", ex);
            }
        }

        /// <summary>
        /// Logs the processing of an incoming password record. A Warning status type gives a
        /// Warning entry and every other status type gives Information, so this handler never
        /// writes an Error entry.
        /// </summary>
        public void PasswordServiceRequestProcessing(object sender, StatusEventArgs<BuildingRequestStatus> eventArgs)
        {
            EventLogEntryType entryType = eventArgs.Status.StatusType == BuildingRequestStatus.BuildingRequestStatusType.Warning ?
                EventLogEntryType.Warning :
                EventLogEntryType.Information;

            // These "-" defaults stay only for fields the context cannot supply; the source
            // connection id, object id and object type are always overwritten from the input
            // record just below.
            string sourceConnectionId = "-";
            string sourceConnectionName = "-";
            string sourceObjectId = "-";
            string sourceObjectName = "-";
            string sourceObjectType = "-";
            string targetConnectionId = "-";
            string targetConnectionName = "-";
            string targetObjectAnchor = "-";
            string targetObjectName = "-";
            string targetObjectType = "-";
            string processingDetails;
            sourceConnectionId = eventArgs.Status.InputRecord.ConnectionId.ToString();
            sourceObjectId = eventArgs.Status.InputRecord.ObjectId;
            sourceObjectType = eventArgs.Status.InputRecord.ObjectType;

            // Without a context the entry is still written, with "-" for the source name and all
            // target fields.
            if (eventArgs.Status.Context != null)
            {
                sourceConnectionName = eventArgs.Status.Context.SourceConnection.Name;
                // A missing source object leaves the name as "-", but the source and target
                // connections themselves are read without a null check.
                sourceObjectName = eventArgs.Status.Context.SouceObject != null ? eventArgs.Status.Context.SouceObject.Name : "-";
                targetConnectionId = eventArgs.Status.Context.TargetConnection.Id.ToString();
                targetConnectionName = eventArgs.Status.Context.TargetConnection.Name;

                if (eventArgs.Status.Context.TargetObject != null)
                {
                    // The target anchor is built from the target object and the target
                    // connection's unique-id attributes, then converted to text.
                    targetObjectAnchor = AnchorBuilder.CreateAnchor(
                        eventArgs.Status.Context.TargetObject,
                        eventArgs.Status.Context.TargetConnection.UniqueIdAttributes
                    ).ToString();
                    targetObjectName = eventArgs.Status.Context.TargetObject.Name;
                    targetObjectType = eventArgs.Status.Context.TargetObject.ObjectType;
                }
            }

            processingDetails = eventArgs.Status.Details;

            try
            {
                if (entryType == EventLogEntryType.Warning)
                {
                    LogProviders.QCEventLog.WriteProcessingIncomingObjectPasswordWarningEvent(CategoryIds.Application, entryType, 
                                                                                sourceConnectionId, sourceConnectionName,
                                                                                sourceObjectId, sourceObjectName, sourceObjectType,
                                                                                targetConnectionId, targetConnectionName,
                                                                                targetObjectAnchor, targetObjectName, targetObjectType,
                                                                                processingDetails);
                }
                else
                {
                    LogProviders.QCEventLog.WriteProcessingIncomingObjectPasswordEvent(CategoryIds.Application, entryType, 
                                                                                sourceConnectionId, sourceConnectionName,
                                                                                sourceObjectId, sourceObjectName, sourceObjectType,
                                                                                targetConnectionId, targetConnectionName,
                                                                                targetObjectAnchor, targetObjectName, targetObjectType,
                                                                                processingDetails);
                }
            }
            catch (Exception ex)
            {
                log.ErrorException("Failed!", ex);
            }
        }

        /// <summary>
        /// Logs sync-history clearing. A null or empty ErrorMessage gives Information and anything
        /// else gives Error. An error takes precedence over the execution status, so a failure
        /// always writes the failed entry; a non-error notification with a status other than Start
        /// or Finished writes nothing.
        /// </summary>
        public void SyncHistoryClearProgress(object sender, SyncHistoryClearEventArgs eventArgs)
        {
            EventLogEntryType entryType = string.IsNullOrEmpty(eventArgs.ErrorMessage) ? 
                EventLogEntryType.Information : 
                EventLogEntryType.Error;
            // Stays "-" for settings types other than AllRecords and OlderThanDays; for example,
            // OlderThanDays 30 gives "Entries older than 30 days".
            string clearSettingsString = "-";

            if (eventArgs.Settings.Type == ClearSyncHistorySettingsType.AllRecords)
            {
                clearSettingsString = "All entries";
            }
            else if (eventArgs.Settings.Type == ClearSyncHistorySettingsType.OlderThanDays)
            {
                clearSettingsString = string.Format("Entries older than {0} days", eventArgs.Settings.OlderThanDays);
            }

            try
            {
                if (entryType == EventLogEntryType.Error)
                {
                    LogProviders.QCEventLog.WriteClearSyncHistoryFailedEvent(CategoryIds.Application, entryType, clearSettingsString, eventArgs.ErrorMessage);
                }
                else if (eventArgs.ExecutionStatus == SyncHistoryClearEventArgs.ExecutionStatuses.Start)
                {
                    LogProviders.QCEventLog.WriteClearSyncHistoryStartedEvent(CategoryIds.Application, entryType, clearSettingsString);
                }
                else if (eventArgs.ExecutionStatus == SyncHistoryClearEventArgs.ExecutionStatuses.Finished)
                {
                    LogProviders.QCEventLog.WriteClearSyncHistoryFinishedEvent(CategoryIds.Application, entryType, clearSettingsString);
                }
            }
            catch (Exception ex)
            {
                log.ErrorException("Failed!", ex);
            }
        }

        #endregion


        /// <summary>
        /// Each step line starts with a newline, so the joined list begins with a line break and
        /// shows one step per line.
        /// </summary>
        private const string listOfStepsTemplate = "\nStep Id: [{0}], Step name: [{1}], Errors: [{2}]";

        /// <summary>
        /// Concatenates one template line per step status, in the collection's order; an empty
        /// collection yields an empty string. The step name is looked up in the workflow's Steps by
        /// the status's StepId. The error figure is the sum of the values of the status's error
        /// counters; for example, error counters of 3 and 1 give "Errors: [4]", and none gives 0.
        /// </summary>
        private string BuildListOfStepsParameter(Workflow workflowConfig, WorkflowStepStatusCollection stepStatuses)
        {
            string listOfSteps = string.Empty;

            foreach (WorkflowStepStatus status in stepStatuses)
            {
                Guid stepId = status.StepId;
                string stepName = workflowConfig.Steps[stepId].Name;
                int errorsCounter = QcCounterCollectionUtils.ErrorCounters(status.Counters).Sum(counter => counter.Value);
                listOfSteps += string.Format(listOfStepsTemplate, stepId, stepName, errorsCounter);
            }

            return listOfSteps;
        }

        /// <summary>
        /// Label placed before ObjectsToBeProcessedCount in step entries. An unknown sync type
        /// throws InvalidOperationException, and since neither ProcessStepExecution nor the
        /// workflow handler catches it, the exception reaches whoever raised the progress event.
        /// </summary>
        private string GetObjectsToBeProcessedDescription(WorkflowStep step)
        {
            switch (step.StepSyncSettings.Type)
            {
                case SyncSettingsType.Provision:
                    return "Objects to be provisioned:";
                case SyncSettingsType.Update:
                    return "Objects to be updated:";
                case SyncSettingsType.Deprovision:
                    return "Objects to be deprovisioned:";
                default:
                    throw new InvalidOperationException("Unknown SyncSettingsType");
            }
        }

        /// <summary>
        /// Label placed before ObjectsProcessedCount; like the previous label, an unknown sync type
        /// throws InvalidOperationException.
        /// </summary>
        private string GetObjectsProcessedDescription(WorkflowStep step)
        {
            switch (step.StepSyncSettings.Type)
            {
                case SyncSettingsType.Provision:
                    return "Target connected system objects provisioned in this run:";
                case SyncSettingsType.Update:
                    return "Target connected system objects updated in this run:";
                case SyncSettingsType.Deprovision:
                    return "Target connected system objects deprovisioned in this run:";
                default:
                    throw new InvalidOperationException("Unknown SyncSettingsType");
            }
        }

        /// <summary>
        /// Writes the per-step entry for the step status that was current during an InProgress
        /// workflow notification. A finished step writes a summary outside test mode, a failed step
        /// writes an Error entry in every mode, and other step stages write nothing. Connection
        /// names come from the step status, while object types and connection ids come from the
        /// step configuration found by StepId.
        /// </summary>
        private void ProcessStepExecution(Workflow workflowConfig, long workflowRunId, ExecutionMode mode,
                                                 WorkflowStepStatus stepStatus)
        {
            Guid stepId = stepStatus.StepId;
            WorkflowStep step = workflowConfig.Steps[stepId];
            string stepName = step.Name;
            const string filter = "-";

            switch (stepStatus.Stage)
            {
                case ExecutionStage.Finished:
                    if (mode != ExecutionMode.TestMode)
                    {
                        // Only this step's own counters decide between Warning and SuccessAudit.
                        bool hasErrors = QcCounterCollectionUtils.HasErrorCounters(stepStatus.Counters);
                        EventLogEntryType entryType = hasErrors ? EventLogEntryType.Warning : EventLogEntryType.SuccessAudit;

                        // Counts are taken from the step's counters for its source and target
                        // connections, in that order.
                        ExecutionSummary executionResult = new ExecutionSummary(step.SourceConnectionId,
                                                                                step.TargetConnectionId,
                                                                                stepStatus.Counters);
                        // Each sync-type label is passed just before the count it describes, so
                        // the entry reads as a label followed by its value.
                        LogProviders.QCEventLog.WriteStepExecutionSummaryEvent(CategoryIds.Ui, entryType, workflowConfig.Name, workflowRunId, stepId, stepName, filter,
                                                        stepStatus.SourceConnectionName, step.SourceObjectType, stepStatus.TargetConnectionName, step.TargetObjectType,
                                                        executionResult.ProcessedSourceObjectsCount, executionResult.NotMeetingScopeConditionsSourceObjectsCount,
                                                        executionResult.ProcessedTargetObjectsCount, executionResult.NotMeetingScopeConditionsTargetObjectsCount,
                                                        executionResult.MappedSourceObjectsCount, executionResult.MappedTargetObjectsCount,
                                                        executionResult.ToMapSourceObjectsCount, executionResult.SourceAmbiguityCount,
                                                        executionResult.ToMapTargetObjectsCount, executionResult.TargetAmbiguityCount,
                                                        executionResult.NotMappedSourceObjectsCount, executionResult.NotMappedTargetObjectsCount,
                                                        GetObjectsToBeProcessedDescription(step), executionResult.ObjectsToBeProcessedCount, executionResult.OperationCreationErrorsCount, 
                                                        executionResult.MappedInThisRunSourceObjectsCount, executionResult.MappedInThisRunTargetObjectsCount,
                                                        GetObjectsProcessedDescription(step), executionResult.ObjectsProcessedCount, executionResult.ObjectsProcessedErrorsCount);
                    }

                    break;
                case ExecutionStage.Failed:
                    // The failure entry repeats the summary's parameters and adds the step's
                    // ErrorMessage, so a partly run step still reports the counts reached.
                    ExecutionSummary executionResultFailed = new ExecutionSummary(step.SourceConnectionId,
                                                                                  step.TargetConnectionId,
                                                                                  stepStatus.Counters);
                    LogProviders.QCEventLog.WriteStepExecutionFailedEvent(CategoryIds.Ui, EventLogEntryType.Error, workflowConfig.Name, workflowRunId, stepId, stepName, filter,
                                                        stepStatus.SourceConnectionName, step.SourceObjectType, stepStatus.TargetConnectionName, step.TargetObjectType,
                                                        executionResultFailed.ProcessedSourceObjectsCount, executionResultFailed.NotMeetingScopeConditionsSourceObjectsCount,
                                                        executionResultFailed.ProcessedTargetObjectsCount, executionResultFailed.NotMeetingScopeConditionsTargetObjectsCount,
                                                        executionResultFailed.MappedSourceObjectsCount, executionResultFailed.MappedTargetObjectsCount,
                                                        executionResultFailed.ToMapSourceObjectsCount, executionResultFailed.SourceAmbiguityCount,
                                                        executionResultFailed.ToMapTargetObjectsCount, executionResultFailed.TargetAmbiguityCount,
                                                        executionResultFailed.NotMappedSourceObjectsCount, executionResultFailed.NotMappedTargetObjectsCount,
                                                        GetObjectsToBeProcessedDescription(step), executionResultFailed.ObjectsToBeProcessedCount, executionResultFailed.OperationCreationErrorsCount,
                                                        executionResultFailed.MappedInThisRunSourceObjectsCount, executionResultFailed.MappedInThisRunTargetObjectsCount,
                                                        GetObjectsProcessedDescription(step), executionResultFailed.ObjectsProcessedCount, executionResultFailed.ObjectsProcessedErrorsCount,
                                                        stepStatus.ErrorMessage);
                    break;
            }
        }

        /// <summary>
        /// Writes one entry for a mapping operation. The operation's Object is indexed by
        /// connection id to get each side's entry; a missing side gives an empty object type and
        /// null details. Manual mapping and clearing entries carry no run id, while by-rule mapping
        /// entries do. Clearing also omits the detail dictionaries. Any other mapping type only
        /// produces an NLog warning.
        /// </summary>
        private void WriteMappingOperationEvent(long runId,
            string targetConnectedSystemName, string sourceConnectedSystemName,
            Guid targetConnectionId, Guid sourceConnectionId, IMappingOperationResult opResult)
        {
            SystemEntry targetSystemEntry = opResult.Operation.Object[targetConnectionId];
            string targetObjectAnchor = string.Empty;
            string targetObjectType = targetSystemEntry != null ? targetSystemEntry.ObjectType : string.Empty;

            SystemEntry sourceSystemEntry = opResult.Operation.Object[sourceConnectionId];
            string sourceObjectAnchor = string.Empty;
            string sourceObjectType = sourceSystemEntry != null ? sourceSystemEntry.ObjectType : string.Empty;

            IDictionary<string, string> sourceDetails = GetObjectDetails(sourceSystemEntry);
            IDictionary<string, string> targetDetails = GetObjectDetails(targetSystemEntry);

            switch (opResult.Operation.MappingType)
            {
                case QcMappingType.ManualMapping:
                    LogProviders.QCEventLog.WriteObjectMappedManuallyEvent(CategoryIds.Ui, EventLogEntryType.SuccessAudit,
                        targetConnectedSystemName, targetObjectAnchor, targetObjectType, targetDetails,
                        sourceConnectedSystemName, sourceObjectAnchor, sourceObjectType, sourceDetails);
                    break;
                case QcMappingType.ByRule:
                    LogProviders.QCEventLog.WriteObjectMappedEvent(CategoryIds.Ui, EventLogEntryType.SuccessAudit, runId,
                        targetConnectedSystemName, targetObjectAnchor, targetObjectType, targetDetails,
                        sourceConnectedSystemName, sourceObjectAnchor, sourceObjectType, sourceDetails);
                    break;
                case QcMappingType.ClearMapping:
                    LogProviders.QCEventLog.WriteObjectUnmappedManuallyEvent(CategoryIds.Ui, EventLogEntryType.SuccessAudit,
                        targetConnectedSystemName, targetObjectAnchor, targetObjectType, 
                        sourceConnectedSystemName, sourceObjectAnchor, sourceObjectType);
                    break;
                default:
                    log.Warn("Event logging for this type of mapping is not supported!");
                    break;
            }
        }

        /// <summary>
        /// Turns an entry's attributes into a dictionary keyed by attribute name; a null entry
        /// gives null. Each value becomes a newline plus ten spaces plus its text, so a String
        /// attribute holding "x" and "y" maps to "\n          x\n          y". Binary values become
        /// a fixed marker, and values of other types are skipped. An attribute with no values, or
        /// with only skipped values, maps to an empty string. Dictionary.Add throws
        /// ArgumentException if two attributes share a name.
        /// </summary>
        private static IDictionary<string, string> GetObjectDetails(SystemEntry systemEntry)
        {
            if (systemEntry == null) return null;

            IDictionary<string, string> objectDetails = new Dictionary<string, string>();

            QcAttributeCollection attributes = systemEntry.Attributes;

            foreach (QcAttribute att in attributes)
            {
                string currentAttributeValues = string.Empty;
                string currentAttributeValue;

                foreach (object attValue in att.Values)
                {
                    // The type belongs to the attribute, so every value of one attribute takes the
                    // same branch.
                    QcAttributeType attType = att.Type;

                    switch (attType)
                    {
                        case QcAttributeType.Binary:
                        {
                            // Binary content is replaced by a marker rather than written to the
                            // event log.
                            currentAttributeValue = "<BINARY DATA>";
                            break;
                        }
                        case QcAttributeType.String:
                        case QcAttributeType.Boolean:
                        case QcAttributeType.Integer:
                        case QcAttributeType.DateTime:
                        {
                            // These four types are written with their own ToString text.
                            currentAttributeValue = attValue.ToString();
                            break;
                        }
                        default:
                            // Here continue moves on to the attribute's next value, so an
                            // unsupported value adds no line to the details text.
                            log.Debug("{0} has not been written into event log details parameter!", Enum.GetName(typeof(QcAttributeType), attType));
                            continue;
                    }

                    // The ten-space indent sets each value off under its attribute in the event
                    // text.
                    currentAttributeValues += string.Format("\n{0}{1}", "          ", currentAttributeValue);
                }

                objectDetails.Add(att.Name, currentAttributeValues);
            }

            return objectDetails;
        }


        #region Test SQL Connection methods

        /// <summary>
        /// Opens the configuration database connection and then the execution-data connection,
        /// writing a connected or failed entry for each. Each attempt has its own catch, so the
        /// second database is tried even when the first fails, and neither failure propagates. One
        /// builder is reused, because assigning ConnectionString replaces all previously parsed
        /// keys. Each connection is disposed by its using block.
        /// </summary>
        private static void TestSQLConnection()
        {
            DbConnectionStringBuilder dbConnectionStringBuilder = new DbConnectionStringBuilder();

            using (var connection = DBConnectionProvider.GetQCConfigurationSqlConnection())
            {
                // The connection string is parsed before Open, so a failure entry can still report
                // the server, database and login settings.
                dbConnectionStringBuilder.ConnectionString = connection.ConnectionString;

                try
                {
                    connection.Open();
                    log.Debug("Test connection to SQL 'QCConfiguration' OK.");
                    WriteServiceConnectedToSQLEvent(dbConnectionStringBuilder);
                }
                catch (Exception ex)
                {
                    // The failure entry carries the exception text formatted by
                    // Utils.BuildExceptionMessage.
                    WriteServiceFailedToConnectToSQLEvent(dbConnectionStringBuilder, Utils.BuildExceptionMessage(ex));
                    log.Debug("Test connection to SQL 'QCConfiguration' failed!");
                }
            }

            using (var connection = DBConnectionProvider.GetQCExecutionDataSqlConnection())
            {
                dbConnectionStringBuilder.ConnectionString = connection.ConnectionString;

                try
                {
                    connection.Open();
                    log.Debug("Test connection to SQL 'QCExecution' OK.");
                    WriteServiceConnectedToSQLEvent(dbConnectionStringBuilder);
                }
                catch (Exception ex)
                {
                    WriteServiceFailedToConnectToSQLEvent(dbConnectionStringBuilder, Utils.BuildExceptionMessage(ex));
                    log.Debug("Test connection to SQL 'QCExecution' failed!");
                }
            }
        }

        /// <summary>
        /// Extracts four connection-string keys and writes an Information entry. Missing keys fall
        /// back to "localhost", empty, "False" and empty. DbConnectionStringBuilder looks keys up
        /// without regard to case. The password key is never read, so it never appears in the
        /// entry.
        /// </summary>
        private static void WriteServiceConnectedToSQLEvent(DbConnectionStringBuilder dbConnectionStringBuilder)
        {
            string dataSource = dbConnectionStringBuilder.ContainsKey("Data Source") ? (string)dbConnectionStringBuilder["Data Source"] : "localhost";
            string initialCatalog = dbConnectionStringBuilder.ContainsKey("Initial Catalog") ? (string)dbConnectionStringBuilder["Initial Catalog"] : string.Empty;
            string integratedSecurity = dbConnectionStringBuilder.ContainsKey("Integrated Security") ? (string)dbConnectionStringBuilder["Integrated Security"] : "False";
            string userId = dbConnectionStringBuilder.ContainsKey("User ID") ? (string)dbConnectionStringBuilder["User ID"] : string.Empty;

            LogProviders.QCEventLog.WriteServiceConnectedToSQLEvent(CategoryIds.Application,
                                EventLogEntryType.Information,
                                dataSource,
                                initialCatalog,
                                integratedSecurity,
                                userId);
        }

        /// <summary>
        /// Performs the same key extraction and defaults as the connected entry, but writes an
        /// Error entry that also carries the formatted exception text.
        /// </summary>
        private static void WriteServiceFailedToConnectToSQLEvent(DbConnectionStringBuilder dbConnectionStringBuilder, string error)
        {
            string dataSource = dbConnectionStringBuilder.ContainsKey("Data Source") ? (string)dbConnectionStringBuilder["Data Source"] : "localhost";
            string initialCatalog = dbConnectionStringBuilder.ContainsKey("Initial Catalog") ? (string)dbConnectionStringBuilder["Initial Catalog"] : string.Empty;
            string integratedSecurity = dbConnectionStringBuilder.ContainsKey("Integrated Security") ? (string)dbConnectionStringBuilder["Integrated Security"] : "False";
            string userId = dbConnectionStringBuilder.ContainsKey("User ID") ? (string)dbConnectionStringBuilder["User ID"] : string.Empty;

            LogProviders.QCEventLog.WriteServiceFailedToConnectToSQLEvent(CategoryIds.Application,
                                EventLogEntryType.Error,
                                dataSource,
                                initialCatalog,
                                integratedSecurity,
                                userId,
                                error);
        }
        #endregion
    }
}
