/*
 * Gives callers a WCF proxy for the IQcSyncHistory contract: every member passes its arguments
 * unchanged to the Channel inherited from ClientBase and returns the service's answer, so the
 * client keeps no state of its own beyond what ClientBase holds. Queries come in two shapes:
 * direct lookups by run id, and Create calls that return a Guid, the same type the paged getters
 * and DisposeChannel take as a cookie. Most members come in a workflow form and a mapping form,
 * and the workflow form also needs a step run id. Only DisposeChannel traps exceptions; every
 * other member lets faults and communication errors reach the caller.
 */
namespace Torritix.QuickConnect.ServiceModel.Internal {
	/// <summary> 
	/// WCF client for IQcSyncHistory.
	/// </summary>
	public class QcSyncHistoryClient : global::System.ServiceModel.ClientBase<IQcSyncHistory>, IQcSyncHistory {

		/// <summary> default constructor: expects there is only one endpoint in config file </summary> 
		public QcSyncHistoryClient() {
		}

		/// <summary> constructor; endpointConfigurationName specifies the name of endpoint in config file </summary> 
		public QcSyncHistoryClient( string endpointConfigurationName) : base(endpointConfigurationName) {
		}


		/// <summary> constructors to support creation of client with dynamic endpoint information </summary> 
		public QcSyncHistoryClient( string endpointConfigurationName, string remoteAddress) : base(endpointConfigurationName, remoteAddress) {
		}

		/// <summary> constructors to support creation of client with dynamic endpoint information </summary> 
		public QcSyncHistoryClient( string endpointConfigurationName, global::System.ServiceModel.EndpointAddress remoteAddress) : base(endpointConfigurationName, remoteAddress) {
		}

		/// <summary> constructors to support creation of client with dynamic endpoint information </summary> 
		public QcSyncHistoryClient(global::System.ServiceModel.Channels.Binding binding, global::System.ServiceModel.EndpointAddress remoteAddress) : base(binding, remoteAddress) {
		}


		/// <summary>
		/// ClientBase sets up the channel behind Channel for the first call, so connection errors
		/// may first show up in whichever of these members is called first rather than at
		/// construction.
		/// </summary>
		public IWorkflowSyncHistoryRun GetWorkflowRun(long workflowRunId) {
			return Channel.GetWorkflowRun(workflowRunId);
		}

		public IMappingSyncHistoryRun GetMappingRun(long mappingRunId) {
			return Channel.GetMappingRun(mappingRunId);
		}

		/// <summary>
		/// Returns the service's list as received; the client neither copies nor checks it for
		/// null.
		/// </summary>
		public global::System.Collections.Generic.IList<IWorkflowStepSyncHistoryRun> GetWorkflowStepRuns(long workflowRunId) {
			return Channel.GetWorkflowStepRuns(workflowRunId);
		}

		public Workflow GetWorkflowRunConfiguration(long runId) {
			return Channel.GetWorkflowRunConfiguration(runId);
		}

		/// <summary>
		/// Needs both the workflow run id and the step run id, while GetMappingRunConfiguration
		/// takes one run id because a mapping run is addressed without steps.
		/// </summary>
		public IWorkflowStepRunConfiguration GetWorkflowStepRunConfiguration(long workflowRunId, long stepRunId) {
			return Channel.GetWorkflowStepRunConfiguration(workflowRunId, stepRunId);
		}

		public IMappingRunConfiguration GetMappingRunConfiguration(long runId) {
			return Channel.GetMappingRunConfiguration(runId);
		}

		/// <summary>
		/// The workflow overload places the entry by workflow run id plus step run id, and the
		/// mapping overload below by mapping run id alone; both also need the connection id and the
		/// entry.
		/// </summary>
		public global::System.Collections.Generic.IEnumerable<string> GetLoadedReferenceAttributes(long workflowRunId, long stepRunId, global::System.Guid connectionId, global::Torritix.QuickConnect.UnifiedConnectorModel.SystemEntry entry) {
			return Channel.GetLoadedReferenceAttributes(workflowRunId, stepRunId, connectionId, entry);
		}

		public global::System.Collections.Generic.IEnumerable<string> GetLoadedReferenceAttributes(long mappingRunId, global::System.Guid connectionId, global::Torritix.QuickConnect.UnifiedConnectorModel.SystemEntry entry) {
			return Channel.GetLoadedReferenceAttributes(mappingRunId, connectionId, entry);
		}

		/// <summary>
		/// Same workflow and mapping pairing as GetLoadedReferenceAttributes, returning a single
		/// entry instead of attribute names.
		/// </summary>
		public global::Torritix.QuickConnect.UnifiedConnectorModel.SystemEntry GetLoadedParent(long workflowRunId, long stepRunId, global::System.Guid connectionId, global::Torritix.QuickConnect.UnifiedConnectorModel.SystemEntry entry) {
			return Channel.GetLoadedParent(workflowRunId, stepRunId, connectionId, entry);
		}

		public global::Torritix.QuickConnect.UnifiedConnectorModel.SystemEntry GetLoadedParent(long mappingRunId, global::System.Guid connectionId, global::Torritix.QuickConnect.UnifiedConnectorModel.SystemEntry entry) {
			return Channel.GetLoadedParent(mappingRunId, connectionId, entry);
		}

		public global::System.Guid CreateFinishedWorkflowRunsChannel() {
			return Channel.CreateFinishedWorkflowRunsChannel();
		}

		/// <summary>
		/// Differs from CreateFinishedWorkflowRunsChannel only in sending a filter; a null filter
		/// is forwarded as is, and what it means is up to the service.
		/// </summary>
		public global::System.Guid CreateFinishedWorkflowRunsChannelByFilter(WorkflowSyncHistoryQueryFilter filters) {
			return Channel.CreateFinishedWorkflowRunsChannelByFilter(filters);
		}

		public global::System.Guid CreateFinishedMappingRunsChannel() {
			return Channel.CreateFinishedMappingRunsChannel();
		}

		public global::System.Guid CreateFinishedMappingRunsChannelByFilter(MappingSyncHistoryQueryFilter filters) {
			return Channel.CreateFinishedMappingRunsChannelByFilter(filters);
		}

		/// <summary>
		/// Six CreateCounterResultsChannel overloads exist: workflow step forms for object counters
		/// with PropertyFilter and for operation counters with OperationPropertyFilter, each with
		/// and without a nullable time window and a result to start from, plus two mapping forms.
		/// The short forms send none of the extra values, so any defaults come from the service.
		/// </summary>
		public global::System.Guid CreateCounterResultsChannel(long workflowRunId, long workflowStepRunId, ObjectsCounterDescriptor counterDescriptor, PropertyFilter[] filter, global::System.Nullable<global::System.DateTime> timeFrom, global::System.Nullable<global::System.DateTime> timeUpto, IMappingOperationResult mappingOperationResultToStart) {
			return Channel.CreateCounterResultsChannel(workflowRunId, workflowStepRunId, counterDescriptor, filter, timeFrom, timeUpto, mappingOperationResultToStart);
		}

		public global::System.Guid CreateCounterResultsChannel(long workflowRunId, long workflowStepRunId, ObjectsCounterDescriptor counterDescriptor, PropertyFilter[] filter) {
			return Channel.CreateCounterResultsChannel(workflowRunId, workflowStepRunId, counterDescriptor, filter);
		}

		/// <summary>
		/// Operation counter counterpart of the object counter overload above, with
		/// IOperationResult as its starting point.
		/// </summary>
		public global::System.Guid CreateCounterResultsChannel(long workflowRunId, long workflowStepRunId, OperationsCounterDescriptor counterDescriptor, OperationPropertyFilter[] filter, global::System.Nullable<global::System.DateTime> timeFrom, global::System.Nullable<global::System.DateTime> timeUpto, IOperationResult operationResultToStart) {
			return Channel.CreateCounterResultsChannel(workflowRunId, workflowStepRunId, counterDescriptor, filter, timeFrom, timeUpto, operationResultToStart);
		}

		public global::System.Guid CreateCounterResultsChannel(long workflowRunId, long workflowStepRunId, OperationsCounterDescriptor counterDescriptor, OperationPropertyFilter[] filter) {
			return Channel.CreateCounterResultsChannel(workflowRunId, workflowStepRunId, counterDescriptor, filter);
		}

		/// <summary>
		/// The mapping forms take no time window; only the overload below adds a mapping result to
		/// start from.
		/// </summary>
		public global::System.Guid CreateCounterResultsChannel(long mappingRunId, ObjectsCounterDescriptor counterDescriptor, PropertyFilter[] filter) {
			return Channel.CreateCounterResultsChannel(mappingRunId, counterDescriptor, filter);
		}

		public global::System.Guid CreateCounterResultsChannel(long mappingRunId, ObjectsCounterDescriptor counterDescriptor, PropertyFilter[] filter, IMappingOperationResult operationResultToStart) {
			return Channel.CreateCounterResultsChannel(mappingRunId, counterDescriptor, filter, operationResultToStart);
		}

		public global::System.Guid CreateReferenceOperationValuesChannel(IOperation rootOperation, string attributeName, PropertyFilter[] filters) {
			return Channel.CreateReferenceOperationValuesChannel(rootOperation, attributeName, filters);
		}

		/// <summary>
		/// Same arguments as CreateReferenceOperationValuesChannel but a separate service
		/// operation, so the two cookies are not interchangeable as far as this client can tell.
		/// </summary>
		public global::System.Guid CreateBackSyncReferenceOperationValuesChannel(IOperation rootOperation, string attributeName, PropertyFilter[] filters) {
			return Channel.CreateBackSyncReferenceOperationValuesChannel(rootOperation, attributeName, filters);
		}

		public global::System.Guid CreateReferenceAttributeValuesChannel(long workflowRunId, long stepRunId, global::System.Guid connectionId, global::Torritix.QuickConnect.UnifiedConnectorModel.SystemEntry entry, string refAttrName, PropertyFilter[] filter) {
			return Channel.CreateReferenceAttributeValuesChannel(workflowRunId, stepRunId, connectionId, entry, refAttrName, filter);
		}

		/// <summary>
		/// Unlike the neighbouring reference attribute overloads, this one takes no connection id,
		/// only the run, step, entry and attribute name.
		/// </summary>
		public global::System.Guid CreateSourceNotMappedReferenceAttributeValuesChannel(long workflowRunId, long stepRunId, global::Torritix.QuickConnect.UnifiedConnectorModel.SystemEntry entry, string refAttrName, PropertyFilter[] filter) {
			return Channel.CreateSourceNotMappedReferenceAttributeValuesChannel(workflowRunId, stepRunId, entry, refAttrName, filter);
		}

		public global::System.Guid CreateReferenceAttributeValuesChannel(long mappingRunId, global::System.Guid connectionId, global::Torritix.QuickConnect.UnifiedConnectorModel.SystemEntry entry, string refAttrName, PropertyFilter[] filter) {
			return Channel.CreateReferenceAttributeValuesChannel(mappingRunId, connectionId, entry, refAttrName, filter);
		}

		public global::System.Guid CreateNestedOperationValuesChannel(IOperation rootOperation, string cookie, OperationPropertyFilter[] filters) {
			return Channel.CreateNestedOperationValuesChannel(rootOperation, cookie, filters);
		}

		public global::System.Guid CreateOperationResultsChannel(OperationResultsQueryFilter queryFilter) {
			return Channel.CreateOperationResultsChannel(queryFilter);
		}

		public global::System.Guid CreateDuplicateAnchorSourceValuesChannel(long workflowRunId, long workflowStepRunId, global::Torritix.QuickConnect.UnifiedConnectorModel.SystemEntry sourceEntry, global::System.Guid connectionId, PropertyFilter[] propertyFilters) {
			return Channel.CreateDuplicateAnchorSourceValuesChannel(workflowRunId, workflowStepRunId, sourceEntry, connectionId, propertyFilters);
		}

		public global::System.Guid CreateDuplicateAnchorSourceValuesChannel(long mappingRunId, global::Torritix.QuickConnect.UnifiedConnectorModel.SystemEntry sourceEntry, global::System.Guid connectionId, PropertyFilter[] propertyFilters) {
			return Channel.CreateDuplicateAnchorSourceValuesChannel(mappingRunId, sourceEntry, connectionId, propertyFilters);
		}

		/// <summary>
		/// Returns its answer directly instead of a cookie, so no DisposeChannel call follows it.
		/// </summary>
		public InfoObjectType GetInfoMessageType(long workflowRunId, long workflowStepRunId, global::Torritix.QuickConnect.UnifiedConnectorModel.SystemEntry sourceEntry, global::System.Guid connectionId) {
			return Channel.GetInfoMessageType(workflowRunId, workflowStepRunId, sourceEntry, connectionId);
		}

		public InfoObjectType GetInfoMessageType(long mappingRunId, global::Torritix.QuickConnect.UnifiedConnectorModel.SystemEntry sourceEntry, global::System.Guid connectionId) {
			return Channel.GetInfoMessageType(mappingRunId, sourceEntry, connectionId);
		}

		/// <summary>
		/// Second CreateOperationResultsChannel overload: it spells the query out as separate
		/// arguments, with nullable connection ids and times so that each can be left open, instead
		/// of one OperationResultsQueryFilter.
		/// </summary>
		public global::System.Guid CreateOperationResultsChannel(string serviceName, global::System.Nullable<global::System.Guid> sourceConnectionId, global::System.Nullable<global::System.Guid> targetConnectionId, string sourceObjectType, string targetObjectType, global::System.Nullable<global::System.DateTime> timeFrom, global::System.Nullable<global::System.DateTime> timeUpto, OperationPropertyFilter[] filters) {
			return Channel.CreateOperationResultsChannel(serviceName, sourceConnectionId, targetConnectionId, sourceObjectType, targetObjectType, timeFrom, timeUpto, filters);
		}

		public global::System.Guid CreateRelatedObjectsChannel(long mappingRunId, global::System.Guid connectionId, global::Torritix.QuickConnect.UnifiedConnectorModel.SystemEntry entry) {
			return Channel.CreateRelatedObjectsChannel(mappingRunId, connectionId, entry);
		}

		public global::System.Guid CreateRelatedObjectsChannel(long workflowRunId, long workflowStepRunId, global::System.Guid connectionId, global::Torritix.QuickConnect.UnifiedConnectorModel.SystemEntry entry) {
			return Channel.CreateRelatedObjectsChannel(workflowRunId, workflowStepRunId, connectionId, entry);
		}

		/// <summary>
		/// Any exception from the call is swallowed and reported as false, so false means either
		/// that the service answered false or that the call failed, and the caller cannot tell
		/// which. A communication failure can also leave the channel faulted, and later calls on
		/// this same client would then fail even though this one returned quietly.
		/// </summary>
		public bool DisposeChannel(global::System.Guid cookie) {
			try {
				return Channel.DisposeChannel(cookie);
			} catch(global::System.Exception) {
				return false;
			}

		}

		/// <summary>
		/// The limit goes to the service without a range check, so zero or negative values arrive
		/// unchanged; it takes no cookie, so from the client's side it is not tied to one channel.
		/// </summary>
		public void SetResultsLimit(int topNumber) {
			Channel.SetResultsLimit(topNumber);
		}

		/// <summary>
		/// Takes a cookie from a Create call and a page size, both forwarded unchecked; the client
		/// keeps no cursor, so what repeated calls with the same cookie return is decided by the
		/// service.
		/// </summary>
		public global::System.Collections.Generic.IList<IWorkflowSyncHistoryRun> GetWorkflowRuns(global::System.Guid cookie, int pageSize) {
			return Channel.GetWorkflowRuns(cookie, pageSize);
		}

		public global::System.Collections.Generic.IList<IMappingSyncHistoryRun> GetMappingRuns(global::System.Guid cookie, int pageSize) {
			return Channel.GetMappingRuns(cookie, pageSize);
		}

		/// <summary>
		/// Follows the same cookie and page size pattern; which Create call's cookie fits this
		/// getter is not checked by the client.
		/// </summary>
		public global::System.Collections.Generic.IList<global::Torritix.QuickConnect.UnifiedConnectorModel.SystemEntry> GetSystemEntries(global::System.Guid cookie, int pageSize) {
			return Channel.GetSystemEntries(cookie, pageSize);
		}

		public global::System.Collections.Generic.IList<IOperation> GetOperations(global::System.Guid cookie, int pageSize) {
			return Channel.GetOperations(cookie, pageSize);
		}

		public global::System.Collections.Generic.IList<IMappingOperation> GetMappingOperations(global::System.Guid cookie, int pageSize) {
			return Channel.GetMappingOperations(cookie, pageSize);
		}

		public global::System.Collections.Generic.IList<IOperationResult> GetOperationResults(global::System.Guid cookie, int pageSize) {
			return Channel.GetOperationResults(cookie, pageSize);
		}

		public global::System.Collections.Generic.IList<IMappingOperationResult> GetMappingOperationResults(global::System.Guid cookie, int pageSize) {
			return Channel.GetMappingOperationResults(cookie, pageSize);
		}

		public global::System.Collections.Generic.IList<IRefAttributeOperationValue> GetReferenceOperationValues(global::System.Guid cookie, int pageSize) {
			return Channel.GetReferenceOperationValues(cookie, pageSize);
		}

		public global::System.Collections.Generic.IList<IOperationResult> GetNestedOperationValues(global::System.Guid cookie, int pageSize) {
			return Channel.GetNestedOperationValues(cookie, pageSize);
		}

		public ClearSyncHistorySettings GetManualClearSyncHistorySettings() {
			return Channel.GetManualClearSyncHistorySettings();
		}

		/// <summary>
		/// Sends the settings and the startClear flag in one call, so saving and starting a clear
		/// reach the service together rather than as two calls.
		/// </summary>
		public void SaveManualClearSyncHistorySettings(ClearSyncHistorySettings settings, bool startClear) {
			Channel.SaveManualClearSyncHistorySettings(settings, startClear);
		}

	}

}
