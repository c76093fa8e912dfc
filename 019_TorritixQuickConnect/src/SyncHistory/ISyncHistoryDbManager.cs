namespace Torritix.QuickConnect.SyncHistory
{
    using System;
    using System.Collections.Generic;
    using Torritix.QuickConnect.ServiceModel.Internal;
    using Torritix.QuickConnect.ServiceModelPublic;

    /// <summary>
    /// The interface for sync history database operations
    /// </summary>
    public interface ISyncHistoryDbManager
    {
        /// <summary>
        /// Creates a new workflow run in sync history
        /// </summary>
        /// <param name="run">The workflow run</param>
        /// <param name="workflow">The workflow</param>
        /// <returns>The id for the created run</returns>
        long CreateWorkflowRun(IWorkflowSyncHistoryRun run, Workflow workflow);

        /// <summary>
        /// Creates a new workflow step run in sync history
        /// </summary>
        /// <param name="run">The workflow step run</param>
        /// <returns>The id for the created run</returns>
        long CreateWorkflowStepRun(IWorkflowStepSyncHistoryRun run);

        /// <summary>
        /// Creates a new workflow step run in sync history
        /// </summary>
        /// <param name="run">The workflow step run</param>
        /// <param name="runConfiguration">The configuration for the run</param>
        /// <returns>The id for the created run</returns>
        long CreateWorkflowStepRun(IWorkflowStepSyncHistoryRun run, IWorkflowStepRunConfiguration runConfiguration);

        /// <summary>
        /// Creates a new mapping run in sync history
        /// </summary>
        /// <param name="run">The mapping run</param>
        /// <returns>The id for the created run</returns>
        long CreateMappingRun(IMappingSyncHistoryRun run);

        /// <summary>
        /// Creates a new mapping run in sync history with the configuration in run
        /// and existing configuration in runConfiguration
        /// </summary>
        /// <param name="run">The mapping run</param>
        /// <param name="runConfiguration">The mapping configuration</param>
        /// <returns>The id for the created run</returns>
        long CreateMappingRun(IMappingSyncHistoryRun run, IMappingRunConfiguration runConfiguration);

        /// <summary>
        /// Returns the workflow run, as far as it's known at the moment. Some of the workflow run data
        /// may be incomplete, depending on whether the run is finished or not.
        /// </summary>
        /// <param name="runId">Workflow run id</param>
        /// <returns>Workflow sync history</returns>
        IWorkflowSyncHistoryRun GetWorkflowRun(long runId);

        /// <summary>
        /// Returns the workflow step run, as far as it's known at the moment. Some of the step run data
        /// may be incomplete, depending on whether the run is finished or not.
        /// </summary>
        /// <param name="workflowRunId">Workflow run id</param>
        /// <param name="stepRunId">Step run id</param>
        /// <returns>Workflow step sync history</returns>
        IWorkflowStepSyncHistoryRun GetWorkflowStepRun(long workflowRunId, long stepRunId);

        /// <summary>
        /// Returns the mapping run, as far as it's known at the moment. Some of the mapping run data
        /// may be incomplete, depending on whether the run is finished or not.
        /// </summary>
        /// <param name="runId">Mapping run id</param>
        /// <returns>Mapping sync history</returns>
        IMappingSyncHistoryRun GetMappingRun(long runId);

        /// <summary>
        /// Returns all the workflow runs for the given workflow name
        /// </summary>
        /// <param name="workflowName">Name of the workflow to find runs for</param>
        /// <returns>IEnumerable over workflow sync history elements</returns>
        IEnumerable<IWorkflowSyncHistoryRun> GetWorkflowRuns(string workflowName);

        /// <summary>
        /// Returns all the workflow runs that haven't been finished
        /// </summary>
        /// <returns>IEnumerable over workflow sync history elements</returns>
        IEnumerable<IWorkflowSyncHistoryRun> GetNotFinishedWorkflowRuns();

        /// <summary>
        /// Returns all the workflow runs of the particular workflow that have not been finished
        /// </summary>
        /// <param name="workflowName">Name of the workflow</param>
        /// <returns>IEnumerable over workflow sync history elements</returns>
        IEnumerable<IWorkflowSyncHistoryRun> GetNotFinishedWorkflowRuns(string workflowName);

        /// <summary>
        /// Returns all the workflow runs that have already been finished.
        /// </summary>
        /// <returns>IEnumerable over workflow sync history elements</returns>
        IEnumerable<IWorkflowSyncHistoryRun> GetFinishedWorkflowRuns();

        /// <summary>
        /// Returns finished workflow runs by specific filters.
        /// </summary>
        /// <param name="filters">Filters for requested runs.</param>
        /// <param name="resultsLimit">Number of first runs to be retrieved.</param>
        /// <returns>IEnumerable over workflow sync history elements.</returns>
        IEnumerable<IWorkflowSyncHistoryRun> GetFinishedWorkflowRuns(WorkflowSyncHistoryQueryFilter filters, int resultsLimit);

        /// <summary>
        ///  Gets finished workflow runs of the particular workflow filtered by criteria
        /// </summary>
        /// <param name="workflowName">Workflow to search for runs.</param>
        /// <param name="filterForRuns">Define filter for runs.</param>
        /// <returns>IEnumerable over workflow sync history elements</returns>
        IEnumerable<IWorkflowSyncHistoryRun> GetFinishedWorkflowRuns(string workflowName, FilterForRuns filterForRuns);

        /// <summary>
        /// Returns all the workflow step runs of the particular workflow run
        /// </summary>
        /// <param name="workflowRunId">Id of the workflow run</param>
        /// <returns>IEnumerable over workflow step sync history elements</returns>
        IEnumerable<IWorkflowStepSyncHistoryRun> GetWorkflowStepRuns(long workflowRunId);

        /// <summary>
        /// Returns all the workflow step runs of the particular workflow run filtered
        /// by criteria
        /// </summary>
        /// <param name="workflowRunId">Workflow run id</param>
        /// <param name="filterForRuns">Filter for runs of particular workflow run</param>
        /// <returns>IEnumerable over workflow step run sync history elements</returns>
        IEnumerable<IWorkflowStepSyncHistoryRun> GetWorkflowStepRuns(long workflowRunId, FilterForRuns filterForRuns);

        /// <summary>
        /// Gets runs of the particular step filtered by criteria
        /// </summary>
        /// <param name="workflowName">Workflow to search for runs.</param>
        /// <param name="filterForRuns">Define filter for runs.</param>
        /// <returns>IEnumerable over workflow sync history elements</returns>
        IEnumerable<IWorkflowStepSyncHistoryRun> GetWorkflowStepRuns(string workflowName, FilterForRuns filterForRuns);

        /// <summary>
        /// Returns all the mapping runs that have already been finished.
        /// </summary>
        /// <returns>IEnumerable over mapping sync history elements</returns>
        IEnumerable<IMappingSyncHistoryRun> GetFinishedMappingRuns();

        /// <summary>
        /// Returns finished mapping runs by specific filters.
        /// </summary>
        /// <param name="filters">Filters for requested runs.</param>
        /// <param name="resultsLimit">Number of first runs to be retrieved.</param>
        /// <returns>IEnumerable over mapping sync history elements.</returns>
        IEnumerable<IMappingSyncHistoryRun> GetFinishedMappingRuns(MappingSyncHistoryQueryFilter filters, int resultsLimit);

        /// <summary>
        /// Gets the workflow configuration used for that workflow run
        /// </summary>
        /// <param name="runId">Id of the run</param>
        /// <returns>The workflow configuration</returns>
        Workflow GetWorkflowRunConfiguration(long runId);

        /// <summary>
        /// Gets the workflow step configuration used for that step run
        /// </summary>
        /// <param name="workflowRunId">Id of the workflow run</param>
        /// <param name="stepRunId">Id of the step run</param>
        /// <returns>The workflow step configuration</returns>
        IWorkflowStepRunConfiguration GetWorkflowStepRunConfiguration(long workflowRunId, long stepRunId);

        /// <summary>
        /// Gets the mapping configuration used for that mapping run
        /// </summary>
        /// <param name="runId">Id of the run</param>
        /// <returns>The mapping configuration</returns>
        IMappingRunConfiguration GetMappingRunConfiguration(long runId);

        /// <summary>
        /// Updates workflow run
        /// </summary>
        /// <param name="runId">The workflow run id</param>
        /// <param name="endTime">Time when the run was finished</param>
        /// <param name="errorMessage">Error message if run has failed</param>
        /// <param name="hasErrorCounters">Flag that shows if run has error counters</param>
        void UpdateWorkflowRun(long runId, DateTime endTime, string errorMessage, bool hasErrorCounters);

        /// <summary>
        /// Updates workflow step run configuration
        /// </summary>
        /// <param name="workflowRunId">Id of the workflow run.</param>
        /// <param name="stepRunId">Id of the step run</param>
        /// <param name="runConfiguration">Configuration of the step run</param>
        void UpdateWorkflowStepRun(long workflowRunId, long stepRunId, IWorkflowStepRunConfiguration runConfiguration);

        /// <summary>
        /// Updates workflow step run counters
        /// </summary>
        /// <param name="workflowRunId">Id of the workflow run.</param>
        /// <param name="stepRunId">Id of the step run</param>
        /// <param name="counters">Counters of the step run</param>
        void UpdateWorkflowStepRun(long workflowRunId, long stepRunId, QcCounterCollection counters);

        /// <summary>
        ///  Updates workflow step run configuration, time and error message
        /// </summary>
        /// <param name="workflowRunId">Id of the workflow run.</param>
        /// <param name="stepRunId">Id of the step run</param>
        /// <param name="endTime">End time of the step run</param>
        /// <param name="errorMessage">Error message of the step run</param>
        /// <param name="counters">Counters of the step run</param>
        void UpdateWorkflowStepRun(long workflowRunId, long stepRunId, DateTime endTime, string errorMessage, QcCounterCollection counters);

        /// <summary>
        /// Updates mapping run configuration
        /// </summary>
        /// <param name="runId">Id of the mapping run</param>
        /// <param name="runConfiguration">Configuration of the mapping run</param>
        void UpdateMappingRun(long runId, IMappingRunConfiguration runConfiguration);

        /// <summary>
        /// Updates mapping run counters
        /// </summary>
        /// <param name="runId">Id of the mapping run</param>
        /// <param name="counters">Counters of the mapping run</param>
        void UpdateMappingRun(long runId, QcCounterCollection counters);

        /// <summary>
        ///  Updates mapping run configuration, time and error message
        /// </summary>
        /// <param name="runId">Id of the mapping run.</param>
        /// <param name="endTime">End time of the mapping run.</param>
        /// <param name="errorMessage">Error message of the mapping run</param>
        /// <param name="counters">Counters of the mapping run.</param>
        void UpdateMappingRun(long runId, DateTime endTime, string errorMessage, QcCounterCollection counters);

        /// <summary>
        /// Saves full operation result. Use this method if you want to save
        /// values with parent/child relations (StartIndex, EndIndex will be calculated automatically)
        /// </summary>
        /// <param name="workflowRunId">Id of the workflow run</param>
        /// <param name="stepRunId">Id of the step run</param>
        /// <param name="opResult">Operation result to be saved</param>
        /// <returns>The id for the saved operation result</returns>
        long SaveOperationResult(long workflowRunId, long stepRunId, IOperationResult opResult);

        /// <summary>
        /// Saves full operation outside of sync. Use this method if you want to save
        /// values with parent/child relations (StartIndex, EndIndex will be calculated automatically)
        /// </summary>
        /// <param name="opResult">Operation result to be saved</param>
        /// <returns>The id for the saved operation result</returns>
        long SaveOperationResult(IOperationResult opResult);

        /// <summary>
        /// Saves nested operation result outside of operation process. Use this method if you want to save
        /// result of nested operations (this method will adjust start/end index)
        /// </summary>
        /// <param name="workflowRunId">Id of the workflow run</param>
        /// <param name="stepRunId">Id of the step run</param>
        /// <param name="rootOperationId">Id of the parent operation result. Output from SaveOperationResult.</param>
        /// <param name="cookie">cookie communicated back from the service engine's agent, designates a value to be paired with requests for easy matching</param>
        /// <param name="operation">Operation passed to the service engine agent</param>
        /// <param name="rootOperationResult">Operation result returned by the service engine agent</param>
        /// <returns>The id for the saved operation result</returns>
        long SaveNestedOperation(long workflowRunId, long stepRunId, long rootOperationId, string cookie, IOperation operation, IOperationResult rootOperationResult);

        /// <summary>
        /// Saves nested operation result. Use this method if you want to save
        /// result of nested operations (this method will adjust start/end index)
        /// </summary>
        /// <param name="rootOperationId">Id of the parent operation result. Output from SaveOperationResult.</param>
        /// <param name="cookie">cookie communicated back from the service engine's agent, designates a value to be paired with requests for easy matching</param>
        /// <param name="operation">Operation passed to the service engine agent</param>
        /// <param name="rootOperationResult">Operation result returned by the service engine agent</param>
        /// <returns>the id for the saved operation result</returns>
        long SaveNestedOperation(long rootOperationId, string cookie, IOperation operation, IOperationResult rootOperationResult);

        /// <summary>
        /// Saves reference attribute operation values
        /// </summary>
        /// <param name="operationId">The id of the operation result that refers to values</param>
        /// <param name="refAttrName">The reference attribute name</param>
        /// <param name="values">The values</param>
        void SaveReferenceOperationValues(long operationId, string refAttrName, IEnumerable<IRefAttributeOperationValue> values);

        /// <summary>
        /// Saves backsync reference attribute operation values
        /// </summary>
        /// <param name="operationId">The id of the operation result that refers to values</param>
        /// <param name="refAttrName">The reference attribute name</param>
        /// <param name="values">The values</param>
        void SaveBackSyncReferenceOperationValues(long operationId, string refAttrName, IEnumerable<IRefAttributeOperationValue> values);

        /// <summary>
        /// Saves full mapping operation result
        /// </summary>
        /// <param name="workflowRunId">Workflow run id</param>
        /// <param name="stepRunId">Step run id</param>
        /// <param name="opResult">Operation result to be saved</param>
        /// <returns>The id for the saved operation result</returns>
        long SaveMappingOperationResult(long workflowRunId, long stepRunId, IMappingOperationResult opResult);

        /// <summary>
        /// Saves full mapping operation result
        /// </summary>
        /// <param name="mappingRunId">Mapping run id</param>
        /// <param name="opResult">Operation result to be saved</param>
        /// <returns>The id of the saved operation result</returns>
        long SaveMappingOperationResult(long mappingRunId, IMappingOperationResult opResult);

        /// <summary>
        /// Gets success operation results by given criteria
        /// </summary>
        /// <param name="workflowRunId">Workflow run id</param>
        /// <param name="stepRunId">Step run id</param>
        /// <param name="filters">Operation property filters</param>
        /// <param name="topNumber">Top records</param>
        /// <param name="timeFrom">Results from date</param>
        /// <param name="timeUpto">Results until date</param>
        /// <param name="operationIdStart">Id for the last operation taken, if null, the record with the biggest operationId is selected</param>
        /// <returns>Enumerable over operation results</returns>
        IEnumerable<IOperationResult> GetSuccessOperationResults(long workflowRunId, long stepRunId, OperationPropertyFilter[] filters, int topNumber, DateTime? timeFrom, DateTime? timeUpto, long? operationIdStart);

        /// <summary>
        /// Gets success operation results
        /// </summary>
        /// <param name="workflowRunId">Workflow run id</param>
        /// <param name="stepRunId">Step run id</param>
        /// <param name="filters">Operation property filters</param>
        /// <param name="topNumber">Top records</param>
        /// <returns>Enumerable over operation results</returns>
        IEnumerable<IOperationResult> GetSuccessOperationResults(long workflowRunId, long stepRunId, OperationPropertyFilter[] filters, int topNumber);

        /// <summary>
        /// Gets failed operation results
        /// </summary>
        /// <param name="workflowRunId">Workflow run id</param>
        /// <param name="stepRunId">Step run id</param>
        /// <param name="filters">Operation property filters</param>
        /// <param name="topNumber">Top records</param>
        /// <returns>Enumerable over operation results</returns>
        IEnumerable<IOperationResult> GetFailedOperationResults(long workflowRunId, long stepRunId, OperationPropertyFilter[] filters, int topNumber);

        /// <summary>
        /// Gets failed operation results by given criteria
        /// </summary>
        /// <param name="workflowRunId">Workflow run id</param>
        /// <param name="stepRunId">Step run id</param>
        /// <param name="filters">Operation property filters</param>
        /// <param name="topNumber">Top records</param>
        /// <param name="operationIdStart">Id for the last operation taken, if null, the record with the biggest operationId is selected</param>
        /// <returns>Enumerable over operation results</returns>
        IEnumerable<IOperationResult> GetFailedOperationResults(long workflowRunId, long stepRunId, OperationPropertyFilter[] filters, int topNumber, long? operationIdStart);

        /// <summary>
        /// Gets operation creation error operations
        /// </summary>
        /// <param name="workflowRunId">Workflow run id</param>
        /// <param name="stepRunId">Step run id</param>
        /// <param name="filters">Operation property filters</param>
        /// <param name="topNumber">Top records</param>
        /// <returns>Enumerable over operation results</returns>
        IEnumerable<IOperationResult> GetOperationCreationErrors(long workflowRunId, long stepRunId, OperationPropertyFilter[] filters, int topNumber);

        /// <summary>
        /// Gets operation creation error operations by given criteria
        /// </summary>
        /// <param name="workflowRunId">Workflow run id</param>
        /// <param name="stepRunId">Step run id</param>
        /// <param name="filters">Operation property filters</param>
        /// <param name="topNumber">Top records</param>
        /// <param name="operationIdStart">Id for the last operation taken, if null, the record with the biggest operationId is selected</param>
        /// <returns>Enumerable over operation results</returns>
        IEnumerable<IOperationResult> GetOperationCreationErrors(long workflowRunId, long stepRunId, OperationPropertyFilter[] filters, int topNumber, long? operationIdStart);

        /// <summary>
        /// Gets the operation results	for the specified connection
        /// </summary>
        /// <param name="connectionId">The service engine connection id</param>
        /// <param name="objectType">The object type name to be filtered</param>
        /// <param name="fromDate">Filter of date from which to get the results</param>
        /// <param name="toDate">Filter of date up to which to get the results</param>
        /// <param name="filters">Operation properties filter</param>
        /// <param name="topNumber">Top number of the entries to get</param>
        /// <returns>Enumerable over operation results</returns>
        IEnumerable<IOperationResult> GetOperationResultsBySourceConnectionId(Guid connectionId, string objectType, DateTime fromDate, DateTime toDate, OperationPropertyFilter[] filters, int topNumber);

        /// <summary>
        /// Gets the operation results for the specified connection
        /// </summary>
        /// <param name="connectionId">The service engine connection id</param>
        /// <param name="objectType">The object type name to be filtered</param>
        /// <param name="fromDate">Filter of date from which to get the results</param>
        /// <param name="toDate">Filter of date up to which to get the results</param>
        /// <param name="filters">Operation properties filter</param>
        /// <param name="topNumber">Top number of the entries to get</param>
        /// <returns>Enumerable over operation results</returns>
        IEnumerable<IOperationResult> GetOperationResultsByTargetConnectionId(Guid connectionId, string objectType, DateTime fromDate, DateTime toDate, OperationPropertyFilter[] filters, int topNumber);

        /// <summary>
        /// Gets the operation results
        /// </summary>
        /// <param name="serviceName">Filter for service engine name, null for ignoring the criteria</param>
        /// <param name="sourceConnectionId">Filter for source service engine connection type, null for ingnoring the criteria</param>
        /// <param name="targetConnectionId">Filter for target service engine connection type, null for ignoring the criteria</param>
        /// <param name="sourceObjectType">Filter for sourceObjectType type, empty string or null for ignoring the criteria</param>
        /// <param name="targetObjectType">Filter for targetObjectType type, empty string or null for ignoring the criteria</param>
        /// <param name="timeFrom">Filter for operations started from a specific time</param>
        /// <param name="timeUpto">Filter for operations finished up to a specific time</param>
        /// <param name="filters">Operation properties filter</param>
        /// <param name="topNumber">Return top number of operations</param>
        /// <returns>Enumerable over operation results</returns>
        IEnumerable<IOperationResult> GetOperationResults(string serviceName, Guid? sourceConnectionId, Guid? targetConnectionId, string sourceObjectType, string targetObjectType, DateTime? timeFrom, DateTime? timeUpto, OperationPropertyFilter[] filters, int topNumber);

        /// <summary>
        /// Gets mapping operation results
        /// </summary>
        /// <param name="workflowRunId">Workflow run id</param>
        /// <param name="stepRunId">Step run id</param>
        /// <param name="filters">Mapping operation property filters</param>
        /// <param name="filteredConnectionId">Connection id to filter only one sides' results. (Guid.Empty for both)</param>
        /// <param name="topNumber">Top records</param>
        /// <param name="timeFrom">Results from date</param>
        /// <param name="timeUpto">Results until date</param>
        /// <param name="operationCookie">Operation cookie for the last taken, if null, all mapping operations are taken</param>
        /// <returns>Enumerable over mapping operation results</returns>
        IEnumerable<IMappingOperationResult> GetMappingOperationResults(long workflowRunId, long stepRunId, PropertyFilter[] filters, Guid filteredConnectionId, int topNumber, DateTime? timeFrom, DateTime? timeUpto, long? operationCookie);

        /// <summary>
        /// Gets mapping operation results
        /// </summary>
        /// <param name="workflowRunId">Workflow run id</param>
        /// <param name="stepRunId">Step run id</param>
        /// <param name="filters">Mapping operation property filters</param>
        /// <param name="filteredConnectionId">Connection id to filter only one sides' results. (Guid.Empty for both)</param>
        /// <param name="topNumber">Top records</param>
        /// <returns>Enumerable over mapping operation results</returns>
        IEnumerable<IMappingOperationResult> GetMappingOperationResults(long workflowRunId, long stepRunId, PropertyFilter[] filters, Guid filteredConnectionId, int topNumber);

        /// <summary>
        /// Gets mapping operation results
        /// </summary>
        /// <param name="mappingRunId">Mapping run id</param>
        /// <param name="filters">Mapping operation property filters</param>
        /// <param name="filteredConnectionId">Connection id to filter only one sides' results. (Guid.Empty for both)</param>
        /// <param name="topNumber">Top records</param>
        /// <returns>Enumerable over mapping operation results</returns>
        IEnumerable<IMappingOperationResult> GetMappingOperationResults(long mappingRunId, PropertyFilter[] filters, Guid filteredConnectionId, int topNumber);

        /// <summary>
        /// Gets mapping operation results by given criteria
        /// </summary>
        /// <param name="mappingRunId">Mapping run id</param>
        /// <param name="filters">Mapping operation property filters</param>
        /// <param name="filteredConnectionId">Connection id to filter only one sides' results. (Guid.Empty for both)</param>
        /// <param name="topNumber">Top records</param>
        /// <param name="operationCookie">Operation cookie for the last taken, if null, all mapping operations are taken</param>
        /// <returns>Enumerable over mapping operation results</returns>
        IEnumerable<IMappingOperationResult> GetMappingOperationResults(long mappingRunId, PropertyFilter[] filters, Guid filteredConnectionId, int topNumber, long? operationCookie);

        /// <summary>
        /// Gets unmapping operation results
        /// </summary>
        /// <param name="mappingRunId">Mapping run id</param>
        /// <param name="filters">Mapping operation property filters</param>
        /// <param name="filteredConnectionId">Connection id to filter only one sides' results. (Guid.Empty for both)</param>
        /// <param name="topNumber">Top records</param>
        /// <returns>Enumerable over mapping operation results</returns>
        IEnumerable<IMappingOperationResult> GetUnmappingOperationResults(long mappingRunId, PropertyFilter[] filters, Guid filteredConnectionId, int topNumber);

        /// <summary>
        /// Gets unmapping operation results by given criteria
        /// </summary>
        /// <param name="mappingRunId">Mapping run id</param>
        /// <param name="filters">Mapping operation property filters</param>
        /// <param name="filteredConnectionId">Connection id to filter only one sides' results. (Guid.Empty for both)</param>
        /// <param name="topNumber">Top records</param>
        /// <param name="operationCookie">Operation cookie for the last taken, if null, all mapping operations are taken</param>
        /// <returns>Enumerable over mapping operation results</returns>
        IEnumerable<IMappingOperationResult> GetUnmappingOperationResults(long mappingRunId, PropertyFilter[] filters, Guid filteredConnectionId, int topNumber, long? operationCookie);

        /// <summary>
        /// Return regular reference operation values for a referencing operation result
        /// </summary>
        /// <param name="operationId">Operation result id</param>
        /// <param name="refAttrName">Reference attribute name</param>
        /// <param name="filters">Reference attribute values filter</param>
        /// <param name="topNumber">Top records</param>
        /// <returns>Enumerable over reference operation values</returns>
        IEnumerable<IRefAttributeOperationValue> GetReferenceOperationValues(long operationId, string refAttrName, PropertyFilter[] filters, int topNumber);

        /// <summary>
        /// Return back sync reference operation values for a referencing operation result
        /// </summary>
        /// <param name="operationId">Operation result id</param>
        /// <param name="refAttrName">Reference attribute name</param>
        /// <param name="filters">Reference attribute values filter</param>
        /// <param name="topNumber">Top records</param>
        /// <returns>Enumerable over reference operation values</returns>
        IEnumerable<IRefAttributeOperationValue> GetBackSyncReferenceOperationValues(long operationId, string refAttrName, PropertyFilter[] filters, int topNumber);

        /// <summary>
        /// Gets nested operations from root operation result
        /// </summary>
        /// <param name="rootOperationId">Id of the root operation result</param>
        /// <param name="cookie">The cookie of operation for filtering nested operations. Null for ignoring</param>
        /// <param name="filters">Operation property filters</param>
        /// <param name="topNumber">Top records</param>
        /// <returns>Enumerable over nested operations</returns>
        IEnumerable<IOperation> GetNestedOperations(long rootOperationId, string cookie, OperationPropertyFilter[] filters, int topNumber);

        /// <summary>
        /// Clear all the existing history
        /// </summary>
        void ClearHistory();

        /// <summary>
        /// Clear the existing history older from clearStartDate
        /// </summary>
        /// <param name="clearStartDate">The point from which the existing history should be cleared</param>
        void ClearHistory(DateTime clearStartDate);

        /// <summary>
        /// Clear all not finished runs older than the given number of days
        /// </summary>
        /// <param name="keepDays">Number of days to preserve old runs.</param>
        void ClearOldNotFinishedRuns(int keepDays);
    }
}
