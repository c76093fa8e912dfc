using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.Server.Execution.WorkflowExecution;
using System.ServiceModel;
using Torritix.QuickConnect.Server.Execution.MappingExecution;
using Torritix.QuickConnect.Server.OperationAppliers;

namespace Torritix.QuickConnect.SyncHistory
{
    /// <summary>
    /// Defines the methods for managing synchronization Histories.
    /// </summary>
    interface ISyncHistoryManager
    {
        /// <summary>
        /// Creates the Workflow Run History.
        /// </summary>
        /// <param name="workflow">workflow object whose summary would be stored.</param>
        /// <param name="isScheduled">true if the workflow run was triggered based on the schedule; false, otherwise</param>
        /// <param name="isQuickRun">true if the workflow run was quick</param>
        /// <returns>The Current WorkflowSyncHistoryRun Object.</returns>
        IWorkflowSyncHistoryRun CreateWorkflowRun(Workflow workflow, bool isScheduled, bool isQuickRun);

        /// <summary>
        /// Creates a sync Workflow Step Run.
        /// </summary>
        /// <param name="workflowRunId">current workflow execution history id.</param>
        /// <param name="step">current workflow step summary.</param>
        /// <param name="sourceConnection">source connection summary.</param>
        /// <param name="targetConnection">target connection summary.</param>
        /// <returns>Current Step Sync History Run Object</returns>
        IWorkflowStepSyncHistoryRun CreateWorkflowStepRun(long workflowRunId, WorkflowStep step, Connection sourceConnection, Connection targetConnection);

        /// <summary>
        /// Creates Mapping Run History.
        /// </summary>
        /// <param name="objectTypesPair">current mapping objects pair.</param>
        /// <param name="connection1">left connection summary.</param>
        /// <param name="connection2">right connection summary.</param>
        /// <param name="isScheduled">true if the workflow run was triggered based on the schedule; false, otherwise</param>
        /// <param name="isUnmappingRun">true if the mapping run was unmapping; false, if it was mapping</param>
        /// <param name="isQuickRun">true if the mapping run was quick</param>
        /// <returns>Current Mapping Run History.</returns>
        IMappingSyncHistoryRun CreateMappingRun(LinkedObjectTypesPair objectTypesPair, Connection connection1, Connection connection2, bool isScheduled, bool isUnmappingRun, bool isQuickRun);

        /// <summary>
        /// Gets the Workflow Run History.
        /// </summary>
        /// <param name="runId">current workflow execution history id.</param>
        /// <returns>Requested WorkflowSyncHistoryRun Object.</returns>
        IWorkflowSyncHistoryRun GetWorkflowRun(long runId);

        /// <summary>
        /// Gets the Workflow Step Run History.
        /// </summary>
        /// <param name="workflowRunId">current workflow execution history id.</param>
        /// <param name="stepRunId">current step execution history id.</param>
        /// <returns>Requested Step Sync History Run Object</returns>
        IWorkflowStepSyncHistoryRun GetWorkflowStepRun(long workflowRunId, long stepRunId);

        /// <summary>
        /// Gets the Mapping Run History.
        /// </summary>
        /// <param name="runId">current mapping run history id.</param>
        /// <returns>Requested Mapping Run History.</returns>
        IMappingSyncHistoryRun GetMappingRun(long runId);

        /// <summary>
        /// Gets the finished Workflow Runs sorted by the end time (the latest runs first)
        /// </summary>
        /// <returns>The finished Workflow Runs.</returns>
        IEnumerable<IWorkflowSyncHistoryRun> GetFinishedWorkflowRuns();

        /// <summary>
        /// resultsLimit caps how many runs are returned, applied after the filters.
        /// </summary>
        IEnumerable<IWorkflowSyncHistoryRun> GetFinishedWorkflowRuns(WorkflowSyncHistoryQueryFilter filters, int resultsLimit);

        /// <summary>
        /// Gets the finished Mapping Runs sorted by the end time (the latest runs first)
        /// </summary>
        /// <returns>The finished Mapping Runs.</returns>
        IEnumerable<IMappingSyncHistoryRun> GetFinishedMappingRuns();

        /// <summary>
        /// Same as the workflow variant but for mapping runs.
        /// </summary>
        IEnumerable<IMappingSyncHistoryRun> GetFinishedMappingRuns(MappingSyncHistoryQueryFilter filters, int resultsLimit);

        /// <summary>
        /// Get all workflow steps upon workflow run id.
        /// </summary>
        /// <param name="workflowRunId">The target workflow runid</param>
        /// <returns>The Workflow Steps published from</returns>
        IEnumerable<IWorkflowStepSyncHistoryRun> GetWorkflowStepRuns(long workflowRunId);

        /// <summary>
        /// Making sure that the Workflow Run History contains the configuration used for that Run.
        /// </summary>
        /// <param name="runId">current workflow execution history id.</param>
        /// <returns>Specified Workflow Object.</returns>
        Workflow GetWorkflowRunConfiguration(long runId);

        /// <summary>
        /// Making sure that the Step Run History contains the configuration used for that Run.
        /// </summary>
        /// <param name="workflowRunId">current workflow execution history id.</param>
        /// <param name="stepRunId">current step execution history id.</param>
        /// <returns>Specified Step Run Configuration Object.</returns>
        IWorkflowStepRunConfiguration GetWorkflowStepRunConfiguration(long workflowRunId, long stepRunId);

        /// <summary>
        /// Making sure that the Mapping Run History contains the configuration used for that Run.
        /// </summary>
        /// <param name="runId">current mapping run history id.</param>
        /// <returns>Specified Mapping Run Configuration Object.</returns>
        IMappingRunConfiguration GetMappingRunConfiguration(long runId);

        /// <summary>
        /// Get a collection from Succeeded Operation History of type Operation Result with defined filters.
        /// </summary>
        /// <param name="workflowRunId">current workflow execution history id.</param>
        /// <param name="stepRunId">current step execution history id.</param>
        /// <param name="filters">an array contains all user defined filters</param>
        /// <param name="topNumber">required number of records.</param>
        /// <param name="timeFrom">Time bottom-parameter for filter (null for this filter is ignored)</param>
        /// <param name="timeUpto">Time top-parameter for filter (null for this filter is ignored)</param>
        /// <param name="operationResultToStart">Operation Result to start the getter from.</param>
        IEnumerable<IOperationResult> GetSuccessOperationResults1(long workflowRunId, long stepRunId, OperationPropertyFilter[] filters, int topNumber, DateTime? timeFrom, DateTime? timeUpto, IOperationResult operationResultToStart);

        /// <summary>
        /// Get a collection from Succeeded Operation History of type Operation Result with defined filters.
        /// </summary>
        /// <param name="workflowRunId">current workflow execution history id.</param>
        /// <param name="stepRunId">current step execution history id.</param>
        /// <param name="filters">an array contains all user defined filters</param>
        /// <param name="topNumber">required number of records.</param>
        IEnumerable<IOperationResult> GetSuccessOperationResults(long workflowRunId, long stepRunId, OperationPropertyFilter[] filters, int topNumber);

        /// <summary>
        /// Get a collection from Failed Operation History of type Operation Result with defined filters.
        /// </summary>
        /// <param name="workflowRunId">current workflow execution history id.</param>
        /// <param name="stepRunId">current step execution history id.</param>
        /// <param name="filters">an array contains all user defined filters</param>
        /// <param name="topNumber"> required number of records.</param>
        IEnumerable<IOperationResult> GetFailedOperationResults(long workflowRunId, long stepRunId, OperationPropertyFilter[] filters, int topNumber);

        /// <summary>
        /// Get a collection from Failed Operation History of type Operation Result with defined filters.
        /// </summary>
        /// <param name="workflowRunId">current workflow execution history id.</param>
        /// <param name="stepRunId">current step execution history id.</param>
        /// <param name="filters">an array contains all user defined filters</param>
        /// <param name="topNumber">required number of records.</param>
        /// <param name="operationResultToStart">Operation Result to start the getter from.</param>
        IEnumerable<IOperationResult> GetFailedOperationResults(long workflowRunId, long stepRunId, OperationPropertyFilter[] filters, int topNumber, IOperationResult operationResultToStart);

        /// <summary>
        /// Get a collection from Operation Errors History of type Operation Result with defined filters.
        /// </summary>
        /// <param name="workflowRunId">current workflow execution history id.</param>
        /// <param name="stepRunId">current step execution history id.</param>
        /// <param name="filters">an array contains all user defined filters</param>
        /// <param name="topNumber">required number of records.</param>
        IEnumerable<IOperationResult> GetOperationCreationErrors(long workflowRunId, long stepRunId, OperationPropertyFilter[] filters, int topNumber);

        /// <summary>
        /// Get a collection from Operation Errors History of type Operation Result with defined filters.
        /// </summary>
        /// <param name="workflowRunId">current workflow execution history id.</param>
        /// <param name="stepRunId">current step execution history id.</param>
        /// <param name="filters">an array contains all user defined filters</param>
        /// <param name="topNumber">required number of records.</param>
        /// <param name="operationResultToStart">Operation Result to start the getter from.</param>
        IEnumerable<IOperationResult> GetOperationCreationErrors(long workflowRunId, long stepRunId, OperationPropertyFilter[] filters, int topNumber, IOperationResult operationResultToStart);

        /// <summary>
        /// Get operations bases on the specified source connection
        /// </summary>
        /// <param name="connectionId">The specified connection id</param>
        /// <param name="objectType">The object type</param>
        /// <param name="fromDate">Starting from</param>
        /// <param name="toDate">Stop at</param>
        /// <param name="filters">OperationPropertyFilter array</param>
        /// <param name="topNumber">Number of operations to retrieve</param>
        IEnumerable<IOperationResult> GetOperationResultsBySourceConnectionId(
            Guid connectionId, string objectType
            , DateTime fromDate, DateTime toDate,
            OperationPropertyFilter[] filters, int topNumber);

        /// <summary>
        /// Get operations based on the specified target connection
        /// </summary>
        /// <param name="connectionId">The specified connection id</param>
        /// <param name="objectType">The object type</param>
        /// <param name="fromDate">starting date</param>
        /// <param name="toDate">finishing date (exlusive)</param>
        /// <param name="filters">OperationPropertyFilter array</param>
        /// <param name="topNumber">Number of operations to retrieve</param>
        /// <returns>Operation Results from the target connection</returns>
        IEnumerable<IOperationResult> GetOperationResultsByTargetConnectionId(
            Guid connectionId, string objectType
            , DateTime fromDate, DateTime toDate,
            OperationPropertyFilter[] filters, int topNumber);

        /// <summary>
        /// Get operations bases on the specified parameters
        /// </summary>
        /// <param name="serviceName">optional service name to filter</param>
        /// <param name="sourceConnectionId">optional source connection id to filter</param>
        /// <param name="targetConnectionId">optional target connection id to filter</param>
        /// <param name="sourceObjectType">optional source object type to filter</param>
        /// <param name="targetObjectType">optional target object type to filter</param>
        /// <param name="timeFrom">starting date, can be null</param>
        /// <param name="timeUpto">finishing date, can be null</param>
        /// <param name="filters">OperationPropertyFilter array</param>
        /// <param name="topNumber">Number of operations to retrieve</param>
        IEnumerable<IOperationResult> GetOperationResults(
            string serviceName, Guid? sourceConnectionId, Guid? targetConnectionId,string sourceObjectType, string targetObjectType
            , DateTime? timeFrom, DateTime? timeUpto,
            OperationPropertyFilter[] filters, int topNumber);

        /// <summary>
        /// Get a collection from Mapping Operation History of type Mapping Operation Result with defined filters.
        /// </summary>
        /// <param name="workflowRunId">current workflow execution history id.</param>
        /// <param name="stepRunId">current step execution history id.</param>
        /// <param name="filters">an array contains all user defined filters.</param>
        /// <param name="filteredConnectionId">connection id to filter on.</param>
        /// <param name="topNumber">required number of records.</param>
        /// <param name="timeFrom">Time bottom-parameter for filter (null for this filter is ignored)</param>
        /// <param name="timeUpto">Time top-parameter for filter (null for this filter is ignored)</param>
        /// <param name="operationResultToStart">Operation Result to start the getter from.</param>
        IEnumerable<IMappingOperationResult> GetMappingOperationResults1(long workflowRunId, long stepRunId, PropertyFilter[] filters, Guid filteredConnectionId, int topNumber, DateTime? timeFrom, DateTime? timeUpto, IMappingOperationResult operationResultToStart);
        
        /// <summary>
        /// Get a collection from Mapping Operation History of type Mapping Operation Result with defined filters.
        /// </summary>
        /// <param name="workflowRunId">current workflow execution history id.</param>
        /// <param name="stepRunId">current step execution history id.</param>
        /// <param name="filters">an array contains all user defined filters.</param>
        /// <param name="filteredConnectionId">connection id to filter on.</param>
        /// <param name="topNumber">required number of records.</param>
        IEnumerable<IMappingOperationResult> GetMappingOperationResults(long workflowRunId, long stepRunId, PropertyFilter[] filters,
                                                                        Guid filteredConnectionId, int topNumber);
        
        /// <summary>
        /// Get a collection from Mapping Operation History of type Mapping Operation Result with defined filters.
        /// </summary>
        /// <param name="mappingRunId">current mapping execution history id.</param>
        /// <param name="filters">an array contains all user defined filters.</param>
        /// <param name="filteredConnectionId">connection id to filter on.</param>
        /// <param name="topNumber">required number of records.</param>
        IEnumerable<IMappingOperationResult> GetMappingOperationResults(long mappingRunId, PropertyFilter[] filters,
                                                                        Guid filteredConnectionId, int topNumber);

        /// <summary>
        /// Get a collection from Mapping Operation History of type Mapping Operation Result with defined filters.
        /// </summary>
        /// <param name="mappingRunId">current mapping execution history id.</param>
        /// <param name="filters">an array contains all user defined filters.</param>
        /// <param name="filteredConnectionId">connection id to filter on.</param>
        /// <param name="topNumber">required number of records.</param>
        IEnumerable<IMappingOperationResult> GetMappingOperationResults(long mappingRunId, PropertyFilter[] filters,
                                                                        Guid filteredConnectionId, int topNumber,
                                                                        IMappingOperationResult operaionResultStartFrom);

        /// <summary>
        /// Get a collection from Mapping Operation History of type Mapping Operation Result with defined filters.
        /// </summary>
        /// <param name="mappingRunId">current mapping execution history id.</param>
        /// <param name="filters">an array contains all user defined filters.</param>
        /// <param name="filteredConnectionId">connection id to filter on.</param>
        /// <param name="topNumber">required number of records.</param>
        IEnumerable<IMappingOperationResult> GetUnmappingOperationResults(long mappingRunId, 
                                                                          PropertyFilter[] filters,
                                                                          Guid filteredConnectionId, 
                                                                          int topNumber);

        /// <summary>
        /// Get a collection from Mapping Operation History of type Mapping Operation Result with defined filters.
        /// </summary>
        /// <param name="mappingRunId">current mapping execution history id.</param>
        /// <param name="filters">an array contains all user defined filters.</param>
        /// <param name="filteredConnectionId">connection id to filter on.</param>
        /// <param name="topNumber">required number of records.</param>
        IEnumerable<IMappingOperationResult> GetUnmappingOperationResults(long mappingRunId, 
                                                                          PropertyFilter[] filters,
                                                                          Guid filteredConnectionId, 
                                                                          int topNumber, 
                                                                          IMappingOperationResult operaionResultStartFrom);


        /// <summary>
        /// Get collection of reference operation values for passed root object.
        /// </summary>
        IEnumerable<IRefAttributeOperationValue> GetReferenceOperationValues(IOperation rootOperation,
            string refAttrName,
            PropertyFilter[] filters,
            int topNumber);

        /// <summary>
        /// Get collection of reference operation values for passed root OPERATION.
        /// </summary>
        IEnumerable<IRefAttributeOperationValue> GetBackSyncReferenceOperationValues(IOperation rootOperation,
            string refAttrName,
            PropertyFilter[] filters,
            int topNumber);

        /// <summary>
        /// Get collection of operations enqueued for execution as a nested operations 
        /// of the specified root operation (for example because was specified in OutboundSyncCompleted logic).
        /// </summary>
        /// <param name="rootOperation">Operation to get nested operations for</param>
        /// <param name="cookies">OPTIONAL. If not empty, only operations enqueued with the passed cookie will be returned.</param>
        /// <param name="filters">OPTIONAL FILTERS</param>
        /// <param name="topNumber">Get not more operations than billed limit</param>
        /// <returns>Nested operations</returns>
        IEnumerable<IOperation> GetNestedOperations(IOperation rootOperation, string cookies, OperationPropertyFilter[] filters,
                                                    int topNumber);

        /// <summary>
        /// The details provider supplies the reference values and nested operations to store with
        /// the result.
        /// </summary>
        void SaveOperationResult(IOperationResult opResult, IOperationDetailsProvider detailsProvider);

        /// <summary>
        /// Removes all stored history.
        /// </summary>
        void ClearHistory();

        /// <summary>
        /// Clears history starting from clearStartDate; the direction of the date range is set by
        /// the implementation.
        /// </summary>
        void ClearHistory(DateTime clearStartDate);

        /// <summary>
        /// Removes runs that never finished and are older than keepDays days; for example 7 keeps
        /// unfinished runs from the last week.
        /// </summary>
        void ClearOldNotFinishedRuns(int keepDays);

        /// <summary>
        /// These handlers have the EventHandler signature so they can be subscribed directly to the
        /// IExecutionManager events of the same names.
        /// </summary>
        void WorkflowsExecutionProgressHandler(object sender, WorkflowExecutionProgressEventArgs eventArgs);

        void WorkflowsOperationsHandler(object sender, WorkflowOperationEventArgs eventArgs);

        void WorkflowsMappingOperationsHandler(object sender, WorkflowMappingOperationEventArgs eventArgs);

        void MappingsExecutionProgressHandler(object sender, Server.Execution.MappingExecution.MappingExecutionProgressEventArgs eventArgs);

        void MappingsMappingOperationsHandler(object sender, MappingMappingOperationEventArgs eventArgs);

        /// <summary>
        /// Handles changes to mapping counters during test-mode runs.
        /// </summary>
        void TestModeMappingCountersChangedHandler(object sender, Server.MappingCountersChangedEventArgs eventArgs);
    }
}
