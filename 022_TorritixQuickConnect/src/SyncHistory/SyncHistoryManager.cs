/*
 * Records the history of sync runs (workflow runs, their steps and mapping runs) and their
 * operation results, with all storage delegated to an ISyncHistoryDbManager. The create methods
 * build a run record stamped with the local service's id and computer name and the local start
 * time, insert it, and put the store-assigned id back on the record. The handler methods take
 * executor progress and operation event arguments and turn each stage into a matching update. Most
 * query methods pass straight through; the paging variants first turn an optional starting result
 * into its stored id. Saving an operation walks its request and back-sync request recursively,
 * storing reference-attribute values and nested operations, each nested one linked to its parent's
 * id.
 */
using System;
using System.Linq;
using Torritix.QuickConnect.Server;
using Torritix.QuickConnect.Server.Execution.MappingExecution;
using Torritix.QuickConnect.Server.Execution.WorkflowExecution;
using Torritix.QuickConnect.Server.OperationAppliers;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.ServiceModel;
using NLog;

namespace Torritix.QuickConnect.SyncHistory {
    /// <summary>
    /// Holds no cache or run state of its own, so every getter returns exactly what dbManager
    /// returns at call time, and every handler writes through immediately.
    /// </summary>
    class SyncHistoryManager : ISyncHistoryManager {
        /// <summary>
        /// Identity of the local service instance; its ServiceId and ComputerName are copied onto
        /// every run record created here, with ComputerName stored as ServiceName.
        /// </summary>
        private readonly ServiceInstanceInfo currentServiceInstanceInfo;

        /// <summary>
        /// Sole persistence target: every create, read, update, save and clear call below ends up
        /// here.
        /// </summary>
        private readonly ISyncHistoryDbManager dbManager;

        public SyncHistoryManager(ServiceInstanceInfo currentServiceInstanceInfo, ISyncHistoryDbManager dbManager) {
            this.currentServiceInstanceInfo = currentServiceInstanceInfo;
            this.dbManager = dbManager;
        }

        #region --- Create Methods ---

        /// <summary>
        /// The record is filled before the insert, so dbManager sees all fields except RunId; the
        /// workflow itself is passed too, alongside the record.
        /// </summary>
        public IWorkflowSyncHistoryRun CreateWorkflowRun(Workflow workflow, bool isScheduled, bool isQuickRun) {
            var run = new WorkflowSyncHistoryRun();
            run.ServiceId = currentServiceInstanceInfo.ServiceId;
            run.ServiceName = currentServiceInstanceInfo.ComputerName;
            run.WorkflowId = workflow.Id;
            run.WorkflowName = workflow.Name;
            run.IsScheduled = isScheduled;
            run.IsQuickRun = isQuickRun;
            // DateTime.Now is local clock time, so start times follow the server's time zone.
            run.StartTime = DateTime.Now;

            // RunId exists only after the insert returns; if CreateWorkflowRun throws, no record
            // is returned to the caller.
            run.RunId = this.dbManager.CreateWorkflowRun(run, workflow);

            return run;
        }

        /// <summary>
        /// A step run is tied to its parent by workflowRunId and gets its own StepRunId from the
        /// store; later reads and updates address it by both ids together.
        /// </summary>
        public IWorkflowStepSyncHistoryRun CreateWorkflowStepRun(
            Int64 workflowRunId,
            WorkflowStep step,
            Connection sourceConnection,
            Connection targetConnection) {
            var run = new WorkflowStepSyncHistoryRun();
            run.WorkflowRunId = workflowRunId;
            run.ServiceId = currentServiceInstanceInfo.ServiceId;
            run.ServiceName = currentServiceInstanceInfo.ComputerName;
            run.StepConfig = step;
            // Only the connection names are kept on the record, not the connection objects, so a
            // rename after the run does not change the history.
            run.SourceConnectionName = sourceConnection.Name;
            run.TargetConnectionName = targetConnection.Name;
            run.StartTime = DateTime.Now;

            // As with workflow runs, the id is written back onto the same object the caller
            // receives.
            run.StepRunId = this.dbManager.CreateWorkflowStepRun(run);

            return run;
        }

        /// <summary>
        /// Mapping runs have no step level; one record covers the linked pair of object types
        /// across two connections.
        /// </summary>
        public IMappingSyncHistoryRun CreateMappingRun(
            LinkedObjectTypesPair objectTypesPair,
            Connection connection1,
            Connection connection2,
            bool isScheduled,
            bool isUnmappingRun,
            bool isQuickRun) {
            var run = new MappingSyncHistoryRun();
            run.ServiceId = currentServiceInstanceInfo.ServiceId;
            run.ServiceName = currentServiceInstanceInfo.ComputerName;
            run.IsUnmappingRun = isUnmappingRun;
            run.LinkedConnectionsPairId = objectTypesPair.LinkedConnectionsPairId;
            run.LinkedObjectTypesPairId = objectTypesPair.Id;
            run.Connection1Id = objectTypesPair.Connection1Id;
            run.Connection2Id = objectTypesPair.Connection2Id;
            // Names are matched by id against both passed connections, so argument order does not
            // matter: if the pair's Connection1Id equals connection2.Id, Connection1Name receives
            // connection2.Name.
            run.Connection1Name = GetConnectionName(objectTypesPair.Connection1Id, connection1, connection2);
            run.Connection2Name = GetConnectionName(objectTypesPair.Connection2Id, connection1, connection2);
            // ObjectType is keyed by connection id, so ObjectType1 always belongs to Connection1Id
            // and ObjectType2 to Connection2Id, whatever order the connections were passed in.
            run.ObjectType1 = objectTypesPair.ObjectType[objectTypesPair.Connection1Id];
            run.ObjectType2 = objectTypesPair.ObjectType[objectTypesPair.Connection2Id];
            run.IsScheduled = isScheduled;
            run.StartTime = DateTime.Now;
            run.IsQuickRun = isQuickRun;

            // The record is returned with RunId set, which the mapping handlers below use as their
            // key.
            run.RunId = this.dbManager.CreateMappingRun(run);

            return run;
        }

        #endregion

        #region --- Get Methods ---

        /// <summary>
        /// Returns the stored record, not the object handed out by CreateWorkflowRun.
        /// </summary>
        public IWorkflowSyncHistoryRun GetWorkflowRun(long runId) {
            return this.dbManager.GetWorkflowRun(runId);
        }

        /// <summary>
        /// A step run is addressed by both ids, its parent workflow run id and its own step run id.
        /// </summary>
        public IWorkflowStepSyncHistoryRun GetWorkflowStepRun(long workflowRunId, long stepRunId) {
            return this.dbManager.GetWorkflowStepRun(workflowRunId, stepRunId);
        }

        public IMappingSyncHistoryRun GetMappingRun(long runId) {
            return this.dbManager.GetMappingRun(runId);
        }

        /// <summary>
        /// The parameterless overload hands the whole selection to the store; the next overload
        /// narrows it by filters and a result limit.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IWorkflowSyncHistoryRun> GetFinishedWorkflowRuns() {
            return this.dbManager.GetFinishedWorkflowRuns();
        }

        public System.Collections.Generic.IEnumerable<IWorkflowSyncHistoryRun> GetFinishedWorkflowRuns(WorkflowSyncHistoryQueryFilter filters, int resultsLimit)
        {
            return this.dbManager.GetFinishedWorkflowRuns(filters, resultsLimit);
        }

        public System.Collections.Generic.IEnumerable<IWorkflowStepSyncHistoryRun> GetWorkflowStepRuns(Int64 workflowRunId) {
            return this.dbManager.GetWorkflowStepRuns(workflowRunId);
        }

        public System.Collections.Generic.IEnumerable<IMappingSyncHistoryRun> GetFinishedMappingRuns() {
            return this.dbManager.GetFinishedMappingRuns();
        }

        public System.Collections.Generic.IEnumerable<IMappingSyncHistoryRun> GetFinishedMappingRuns(MappingSyncHistoryQueryFilter filters, int resultsLimit)
        {
            return this.dbManager.GetFinishedMappingRuns(filters, resultsLimit);
        }

        /// <summary>
        /// Paging variant with a time window: a null starting result is passed on as a null id,
        /// otherwise OperationResultTools.GetResultId extracts the stored id, and both are given to
        /// the store together with topNumber.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IOperationResult> GetSuccessOperationResults1(long workflowRunId, long stepRunId, OperationPropertyFilter[] filters, int topNumber, DateTime? timeFrom, DateTime? timeUpto, IOperationResult operationResultToStart)
        {
            long? resultId = operationResultToStart == null ? null : OperationResultTools.GetResultId(operationResultToStart);
            return dbManager.GetSuccessOperationResults(workflowRunId, stepRunId, filters, topNumber, timeFrom, timeUpto, resultId);
        }

        /// <summary>
        /// Unpaged form: the same query with no time window and no starting id.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IOperationResult> GetSuccessOperationResults(Int64 workflowRunId, Int64 stepRunId, OperationPropertyFilter[] filters, Int32 topNumber) {
            return this.dbManager.GetSuccessOperationResults(workflowRunId, stepRunId, filters, topNumber);
        }

        public System.Collections.Generic.IEnumerable<IOperationResult> GetFailedOperationResults(Int64 workflowRunId, Int64 stepRunId, OperationPropertyFilter[] filters, Int32 topNumber) {
            return this.dbManager.GetFailedOperationResults(workflowRunId, stepRunId, filters, topNumber);
        }

        /// <summary>
        /// Paging over failed results uses the same null-to-null, result-to-id conversion as the
        /// success variant, but with no time window.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IOperationResult> GetFailedOperationResults(Int64 workflowRunId, Int64 stepRunId, OperationPropertyFilter[] filters, Int32 topNumber, IOperationResult operationResultToStart) {
            long? resultId = operationResultToStart == null ? null : OperationResultTools.GetResultId(operationResultToStart);
            return dbManager.GetFailedOperationResults(workflowRunId, stepRunId, filters, topNumber, resultId);
        }

        public System.Collections.Generic.IEnumerable<IOperationResult> GetOperationCreationErrors(Int64 workflowRunId, Int64 stepRunId, OperationPropertyFilter[] filters, Int32 topNumber) {
            return this.dbManager.GetOperationCreationErrors(workflowRunId, stepRunId, filters, topNumber);
        }

        /// <summary>
        /// Creation errors page the same way as failed results, by the stored id of the starting
        /// result.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IOperationResult> GetOperationCreationErrors(Int64 workflowRunId, Int64 stepRunId, OperationPropertyFilter[] filters, Int32 topNumber, IOperationResult operationResultToStart) {
            long? resultId = operationResultToStart == null ? null : OperationResultTools.GetResultId(operationResultToStart);
            return dbManager.GetOperationCreationErrors(workflowRunId, stepRunId, filters, topNumber, resultId);
        }

        /// <summary>
        /// Queries across runs by connection instead of by run id: the source side here, the target
        /// side in the next method, both limited to a date range and topNumber.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IOperationResult> GetOperationResultsBySourceConnectionId(Guid connectionId, String objectType, DateTime fromDate, DateTime toDate, OperationPropertyFilter[] filters, Int32 topNumber) {
            return this.dbManager.GetOperationResultsBySourceConnectionId(connectionId, objectType, fromDate, toDate, filters, topNumber);
        }

        public System.Collections.Generic.IEnumerable<IOperationResult> GetOperationResultsByTargetConnectionId(Guid connectionId, String objectType, DateTime fromDate, DateTime toDate, OperationPropertyFilter[] filters, Int32 topNumber) {
            return this.dbManager.GetOperationResultsByTargetConnectionId(connectionId, objectType, fromDate, toDate, filters, topNumber);
        }

        /// <summary>
        /// Every criterion except filters and topNumber is nullable or a reference, so the store
        /// receives whatever subset the caller supplies.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IOperationResult> GetOperationResults(String serviceName, Guid? sourceConnectionId, Guid? targetConnectionId, String sourceObjectType, String targetObjectType, DateTime? timeFrom, DateTime? timeUpto, OperationPropertyFilter[] filters, Int32 topNumber) {
            return this.dbManager.GetOperationResults(serviceName, sourceConnectionId, targetConnectionId, sourceObjectType, targetObjectType, timeFrom, timeUpto, filters, topNumber);
        }

        /// <summary>
        /// Mapping-result counterpart of the "1" paging method above, adding filteredConnectionId
        /// and working on IMappingOperationResult.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IMappingOperationResult> GetMappingOperationResults1(long workflowRunId, long stepRunId, PropertyFilter[] filters, Guid filteredConnectionId, int topNumber, DateTime? timeFrom, DateTime? timeUpto, IMappingOperationResult operationResultToStart)
        {
            long? resultId = operationResultToStart == null ? null : OperationResultTools.GetResultId(operationResultToStart);
            return dbManager.GetMappingOperationResults(workflowRunId, stepRunId, filters, filteredConnectionId, topNumber, timeFrom, timeUpto, resultId);
        }

        public System.Collections.Generic.IEnumerable<IMappingOperationResult> GetMappingOperationResults(Int64 workflowRunId, Int64 stepRunId, PropertyFilter[] filters, Guid filteredConnectionId, Int32 topNumber) {
            return this.dbManager.GetMappingOperationResults(workflowRunId, stepRunId, filters, filteredConnectionId, topNumber);
        }

        /// <summary>
        /// These overloads take a mapping run id instead of workflow and step run ids, for results
        /// of standalone mapping runs.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IMappingOperationResult> GetMappingOperationResults(Int64 mappingRunId, PropertyFilter[] filters, Guid filteredConnectionId, Int32 topNumber) {
            return this.dbManager.GetMappingOperationResults(mappingRunId, filters, filteredConnectionId, topNumber);
        }

        public System.Collections.Generic.IEnumerable<IMappingOperationResult> GetMappingOperationResults(Int64 mappingRunId, PropertyFilter[] filters, Guid filteredConnectionId, Int32 topNumber, IMappingOperationResult operationResultToStart) {
            long? resultId = operationResultToStart == null ? null : OperationResultTools.GetResultId(operationResultToStart);
            return dbManager.GetMappingOperationResults(mappingRunId, filters, filteredConnectionId, topNumber, resultId);
        }

        /// <summary>
        /// Unmapping results are read through their own store call but take the same arguments and
        /// paging as mapping results.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IMappingOperationResult> GetUnmappingOperationResults(Int64 mappingRunId, PropertyFilter[] filters, Guid filteredConnectionId, Int32 topNumber) {
            return this.dbManager.GetUnmappingOperationResults(mappingRunId, filters, filteredConnectionId, topNumber);
        }

        public System.Collections.Generic.IEnumerable<IMappingOperationResult> GetUnmappingOperationResults(Int64 mappingRunId, PropertyFilter[] filters, Guid filteredConnectionId, Int32 topNumber, IMappingOperationResult operationResultToStart) {
            long? resultId = operationResultToStart == null ? null : OperationResultTools.GetResultId(operationResultToStart);
            return dbManager.GetUnmappingOperationResults(mappingRunId, filters, filteredConnectionId, topNumber, resultId);
        }

        /// <summary>
        /// Only SyncHistoryOperation instances carry the stored Id this query needs; a null
        /// operation or any other IOperation implementation makes the cast yield null, and
        /// InvalidOperationException is thrown.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IRefAttributeOperationValue> GetReferenceOperationValues(IOperation rootOperation, String refAttrName, PropertyFilter[] filters, Int32 topNumber) {
            var operation = rootOperation as SyncHistoryOperation;
            if (operation == null) {
                throw new InvalidOperationException();
            }
            return this.dbManager.GetReferenceOperationValues(operation.Id, refAttrName, filters, topNumber);
        }

        /// <summary>
        /// Same cast rule as above, reading the back-sync reference values saved by
        /// SaveOperationDetails.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IRefAttributeOperationValue> GetBackSyncReferenceOperationValues(IOperation rootOperation, String refAttrName, PropertyFilter[] filters, Int32 topNumber) {
            var operation = rootOperation as SyncHistoryOperation;
            if (operation == null) {
                throw new InvalidOperationException();
            }
            return this.dbManager.GetBackSyncReferenceOperationValues(operation.Id, refAttrName, filters, topNumber);
        }

        /// <summary>
        /// Same cast rule; cookies selects which group of nested operations is read back, matching
        /// the Cookie stored when they were saved.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IOperation> GetNestedOperations(IOperation rootOperation, String cookies, OperationPropertyFilter[] filters, Int32 topNumber) {
            var operation = rootOperation as SyncHistoryOperation;
            if (operation == null) {
                throw new InvalidOperationException();
            }
            return this.dbManager.GetNestedOperations(operation.Id, cookies, filters, topNumber);
        }

        /// <summary>
        /// Returns the stored configuration, not a live one, so later edits to the workflow are not
        /// reflected here.
        /// </summary>
        public Workflow GetWorkflowRunConfiguration(long runId) {
            return this.dbManager.GetWorkflowRunConfiguration(runId);
        }

        public IWorkflowStepRunConfiguration GetWorkflowStepRunConfiguration(long workflowRunId, long stepRunId) {
            return this.dbManager.GetWorkflowStepRunConfiguration(workflowRunId, stepRunId);
        }

        /// <summary>
        /// Returns the configuration stored by MappingsExecutionProgressHandler at the Initialized
        /// stage.
        /// </summary>
        public IMappingRunConfiguration GetMappingRunConfiguration(long runId) {
            return this.dbManager.GetMappingRunConfiguration(runId);
        }


        #endregion

        #region --- Persistence handlers ---

        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The run-level update and the step-level updates are independent checks, so one event can
        /// trigger both: a finished run, plus writes for its current step if the run stage is
        /// InProgress.
        /// </summary>
        public void WorkflowsExecutionProgressHandler(object sender, WorkflowExecutionProgressEventArgs eventArgs) {
            var runId = eventArgs.Status.RunId;
            ExecutionMode executionMode = eventArgs.Status.Mode;
            if (eventArgs.Status.IsFinished)
            {
                // hasErrors is true when any step's counters contain error counters; with no step
                // statuses, Any returns false and the run is stored without errors.
                Boolean hasErrors = eventArgs.Status.StepStatuses.Any(stepStatus => QcCounterCollectionUtils.HasErrorCounters(stepStatus.Counters));
                dbManager.UpdateWorkflowRun(runId, eventArgs.Status.EndTime, eventArgs.Status.ErrorMessage, hasErrors);
            }
            // Step-level writes happen only while the run as a whole is InProgress; events at
            // other run stages only reach the run-level update above.
            if (eventArgs.Status.Stage == ExecutionStage.InProgress) {
                // Only the current step is written per event; earlier steps were recorded by
                // earlier events.
                var currentStepStatus = eventArgs.Status.CurrentStepStatus;
                long currentStepRunId = currentStepStatus.StepRunId;
                switch (currentStepStatus.Stage)
                {
                    case ExecutionStage.Started:
                        // The step configuration is kept for every mode except ApplyChanges, so
                        // GetWorkflowStepRunConfiguration has no saved configuration for an apply
                        // run step.
                        if (executionMode != ExecutionMode.ApplyChanges) {
                            dbManager.UpdateWorkflowStepRun(runId, currentStepRunId, eventArgs.CurrentStepRunConfiguration);
                        }
                        break;
                    case ExecutionStage.InProgress:
                        // Intermediate counters in progress are saved only in Full mode.
                        // Other modes record counters only when the step finishes.
                        if (executionMode == ExecutionMode.Full)
                        {
                            dbManager.UpdateWorkflowStepRun(runId, currentStepRunId, currentStepStatus.Counters);
                        }
                        break;
                    default:
                        break;
                } 
                
                // Checked after the switch and in every mode, so a finished step always gets its
                // end time, error message and final counters, even where intermediate counters
                // were skipped.
                if (currentStepStatus.IsFinished)
                {
                    dbManager.UpdateWorkflowStepRun(
                        runId,
                        currentStepRunId,
                        currentStepStatus.EndTime,
                        currentStepStatus.ErrorMessage,
                        currentStepStatus.Counters
                    );
                }
            }
        }

        /// <summary>
        /// The top-level result is saved first because its returned id is the parent id for the
        /// detail rows saved next.
        /// </summary>
        public void WorkflowsOperationsHandler(object sender, WorkflowOperationEventArgs eventArgs) {
            var workflowRunId = eventArgs.RunId;
            var stepRunId = eventArgs.CurrentStepRunId;
            var opResult = eventArgs.CurrentOperationResult;
            long operationId = dbManager.SaveOperationResult(workflowRunId, stepRunId, opResult);
            // The lambda captures workflowRunId, stepRunId and opResult, so nested operations at
            // every depth are saved against the same run, step and top-level result.
            SaveOperationDetails(
                operationId,
                eventArgs.CurrentOperationResult.Operation,
                eventArgs.OperationDetailsProvider,
                (opId, cookie, nestedOperation) => {
                            return dbManager.SaveNestedOperation(workflowRunId, stepRunId, opId, cookie, nestedOperation, opResult);
                        }
                );
        }

        /// <summary>
        /// Mapping operation results from a workflow step are saved as a single row; no reference
        /// values or nested operations are walked for them.
        /// </summary>
        public void WorkflowsMappingOperationsHandler(object sender, WorkflowMappingOperationEventArgs eventArgs) {
            dbManager.SaveMappingOperationResult(eventArgs.RunId, eventArgs.CurrentStepRunId, eventArgs.CurrentOperationResult);
        }

        /// <summary>
        /// End time comes from eventArgs.Time, not from a status end time, and the stage switch
        /// decides between configuration, final and counter-only writes.
        /// </summary>
        public void MappingsExecutionProgressHandler(object sender, MappingExecutionProgressEventArgs eventArgs) {
            var time = eventArgs.Time;
            var runId = eventArgs.Status.RunId;
            ExecutionMode executionMode = eventArgs.Status.Mode;
            // The end time, error message and counters are written when the run ends in its mode
            // (a test-mode run that has finished waits for its commit, CommitMappingRun); before
            // that, progress only refreshes the counters.
            switch (eventArgs.Status.Stage) {
                // the executor reads the run configuration after Started; Initialized carries it
                case ExecutionStage.Initialized:
                    // The configuration is saved at Initialized so that GetMappingRunConfiguration
                    // can return it; in ApplyChanges mode nothing is written at this stage.
                    if (executionMode != ExecutionMode.ApplyChanges) {
                        dbManager.UpdateMappingRun(runId, eventArgs.RunConfiguration);
                    }
                    break;
                case ExecutionStage.Finished:
                case ExecutionStage.Failed:
                case ExecutionStage.Stopped:
                // The three end stages and InProgress share one branch, so the choice between a
                // final and a counter-only write rests on Status.IsFinished, not on the stage;
                // stages other than these four, such as Started, write nothing.
                case ExecutionStage.InProgress:
                    if (eventArgs.Status.IsFinished)
                    {
                        dbManager.UpdateMappingRun(runId, time, eventArgs.Status.ErrorMessage, eventArgs.Status.Counters);
                    }
                    else
                    {
                        // Counters are replaced with the latest snapshot; end time and error
                        // message stay unset until a finished event arrives.
                        dbManager.UpdateMappingRun(runId, eventArgs.Status.Counters);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Standalone mapping runs save each result by run id alone, with no step id.
        /// </summary>
        public void MappingsMappingOperationsHandler(object sender, MappingMappingOperationEventArgs eventArgs) {
            dbManager.SaveMappingOperationResult(eventArgs.RunId, eventArgs.CurrentOperationResult);
        }

        /// <summary>
        /// Test-mode counter changes carry their own MappingRunId, so they update the run directly
        /// without a status object.
        /// </summary>
        public void TestModeMappingCountersChangedHandler(object sender, MappingCountersChangedEventArgs eventArgs) {
            this.dbManager.UpdateMappingRun(eventArgs.MappingRunId, eventArgs.Counters);
        }

        public void ClearHistory() {
            dbManager.ClearHistory();
        }

        /// <summary>
        /// The date is passed through unchanged; which rows it selects is decided by
        /// dbManager.ClearHistory.
        /// </summary>
        public void ClearHistory(DateTime clearStartDate) {
            dbManager.ClearHistory(clearStartDate);
        }

        /// <summary>
        /// keepDays is passed through unchanged; its meaning is applied by dbManager.
        /// </summary>
        public void ClearOldNotFinishedRuns(int keepDays) {
            dbManager.ClearOldNotFinishedRuns(keepDays);
        }
        
        #endregion

        /// <summary>
        /// Saves a result outside any workflow run or step, and nested operations use the
        /// SaveNestedOperation overload without run ids.
        /// </summary>
        public void SaveOperationResult(IOperationResult opResult, IOperationDetailsProvider detailsProvider) {
            long operationId = dbManager.SaveOperationResult(opResult);
            SaveOperationDetails(
                    operationId,
                    opResult.Operation,
                    detailsProvider,
                    (opId, cookie, nestedOperation) => {
                            return dbManager.SaveNestedOperation(opId, cookie, nestedOperation, opResult);
                        }
                );
        }

        #region --- Private Helpers ---

        /// <summary>
        /// connection1 is checked first, so if both connections share the id its name wins; an id
        /// matching neither yields String.Empty rather than null, and the record is still stored.
        /// </summary>
        private String GetConnectionName(Guid connectionId, Connection connection1, Connection connection2) {
            if (connectionId == connection1.Id) {
                return connection1.Name;
            }
            if (connectionId == connection2.Id) {
                return connection2.Name;
            }

            return String.Empty;
        }

        /// <summary>
        /// Only Provision, Update and Deprovision requests carry updated reference attributes here;
        /// any other type throws "unknown request type!".
        /// </summary>
        private Torritix.QuickConnect.UnifiedConnectorModel.QcAttributeNameCollection GetUpdatedReferenceAttributes(Request request) {
            switch (request.Type) {
                case RequestType.Provision:
                    return request.AsProvisionRequest().UpdatedRefAttributes;
                case RequestType.Update:
                    return request.AsUpdateRequest().UpdatedRefAttributes;
                case RequestType.Deprovision:
                    return request.AsDeprovisionRequest().UpdatedRefAttributes;
                default:
                    throw new InvalidOperationException("unknown request type!");
            }
        }
        /// <summary>
        /// Same three-way switch as above, so both helpers accept and reject exactly the same
        /// request types.
        /// </summary>
        private System.Collections.Generic.IList<NestedOperationsDescriptor> GetNestedOperationsDescriptors(Request request) {
            switch (request.Type) {
                case RequestType.Provision:
                    return request.AsProvisionRequest().NestedOperations;
                case RequestType.Update:
                    return request.AsUpdateRequest().NestedOperations;
                case RequestType.Deprovision:
                    return request.AsDeprovisionRequest().NestedOperations;
                default:
                    throw new InvalidOperationException("unknown request type!");
            }
        }
        /// <summary>
        /// Recursive walk: for the request and the back-sync request, each if non-null, it saves
        /// reference values per updated attribute, then saves each nested operation through the
        /// callback and recurses with the returned id as parent. For example, an Update request
        /// with one updated attribute and one descriptor whose cookie yields two nested operations
        /// gives one reference-value save under operationId, two callback saves returning new ids,
        /// and two recursive calls under those ids. Recursion stops at operations with no requests
        /// or no descriptors.
        /// </summary>
        private void SaveOperationDetails(
            long operationId,
            IOperation operation,
            IOperationDetailsProvider detailsProvider,
            Func<long, String, IOperation, long> saveNestedOperationsFunc
            ) {
            // A null request skips only the forward part; the back-sync part below is still
            // checked.
            var request = operation.OperationRequest;
            if (request != null) {
                var updatedRefAttributes = GetUpdatedReferenceAttributes(request);
                // Each updated attribute is read from the provider and saved under the current
                // operationId, one store call per attribute.
                foreach (String refAttr in updatedRefAttributes) {
                    var refOperations = detailsProvider.GetReferenceOperationValues(operation, refAttr);
                    dbManager.SaveReferenceOperationValues(
                        operationId,
                        refAttr,
                        refOperations
                    );
                }
                var nestedOperDescs = GetNestedOperationsDescriptors(request);
                foreach (NestedOperationsDescriptor nestedOperDesc in nestedOperDescs) {
                    // The descriptor's Cookie both selects the nested operations from the provider
                    // and is stored with each saved nested operation.
                    var nestedOperations = detailsProvider.GetNestedOperations(operation, nestedOperDesc.Cookie);
                    foreach (IOperation nestedOperation in nestedOperations) {
                        // The callback, not dbManager directly, decides which SaveNestedOperation
                        // overload stores the nested operation, so the workflow and standalone
                        // callers keep their own context through every level.
                        long nestedOperationId = saveNestedOperationsFunc(operationId, nestedOperDesc.Cookie, nestedOperation);
                        // Recursing with the nested operation's new id makes its own reference
                        // values and nested operations children of it, not of the root.
                        SaveOperationDetails(
                            nestedOperationId,
                            nestedOperation,
                            detailsProvider,
                            saveNestedOperationsFunc
                            );
                    }
                }
            }

            // Handled after the forward part and independently of it, so an operation can store
            // both forward and back-sync details.
            var backSyncRequest = operation.BackSyncRequest;
            if (backSyncRequest != null) {
                var updatedRefAttributes = GetUpdatedReferenceAttributes(backSyncRequest);
                foreach (String refAttr in updatedRefAttributes) {
                    // Back-sync reference values are read and stored through their own provider
                    // and store calls, kept apart from the forward values saved above.
                    var refOperations = detailsProvider.GetBackSyncReferenceOperationValues(operation, refAttr);
                    dbManager.SaveBackSyncReferenceOperationValues(
                        operationId,
                        refAttr,
                        refOperations
                    );
                }
                // Nested operations here are fetched with the same provider call and saved through
                // the same callback as in the forward part, under the same parent operationId.
                var nestedOperDescs = GetNestedOperationsDescriptors(backSyncRequest);
                foreach (NestedOperationsDescriptor nestedOperDesc in nestedOperDescs) {
                    var nestedOperations = detailsProvider.GetNestedOperations(operation, nestedOperDesc.Cookie);
                    foreach (IOperation nestedOperation in nestedOperations) {
                        long nestedOperationId = saveNestedOperationsFunc(operationId, nestedOperDesc.Cookie, nestedOperation);
                        SaveOperationDetails(
                            nestedOperationId,
                            nestedOperation,
                            detailsProvider,
                            saveNestedOperationsFunc
                            );
                    }
                }
            }

        }

        #endregion
    }
}
