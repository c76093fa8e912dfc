/*
 * Forwards every operation of the IQcService contract to a remote service through the WCF channel
 * that ClientBase builds from an endpoint configuration name, an address or an explicit binding.
 * Each public method hands its arguments straight to Channel and returns whatever the service
 * sends back. The client holds no data of its own beyond the base class's channel and one logger
 * shared by all instances. Most methods wrap the call in debug logging: an opening brace on entry,
 * the exception if one occurs, and a closing brace on exit. A few forward with no logging at all,
 * and the start methods return a long that the caller must keep for the stop and commit methods.
 */
namespace JalneBex.ServiceModel
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using JalneBex.Common.Configuration;
    using JalneBex.Common.Operations;
    using JalneBex.ServiceModel.DataContracts;
    using JalneBex.Scheduling;

    /// <summary>
    /// Deriving from ClientBase gives the channel and its lifecycle (open, fault, close, abort) to
    /// the base class. Implementing IQcService as well lets callers use this class wherever the
    /// contract interface is expected. The caller still closes or aborts the instance when done.
    /// </summary>
    public class QcServiceClient : ClientBase<IQcService>, IQcService
    {
        /// <summary>
        /// Static, so one NLog logger named after this class serves every client instance. All
        /// entry, exit and exception messages go to it at Debug level, so they appear only when
        /// that level is enabled for this logger.
        /// </summary>
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        #region Constructors

        /// <summary>
        /// Uses the single client endpoint for IQcService from the application configuration;
        /// ClientBase fails if the configuration has none, or more than one, for the contract.
        /// </summary>
        public QcServiceClient()
        {
        }

        /// <summary>
        /// Picks the named client endpoint element from configuration, which is needed when several
        /// endpoints exist for the contract.
        /// </summary>
        public QcServiceClient(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {
        }

        /// <summary>
        /// Keeps the binding and behaviors of the named endpoint but replaces its configured
        /// address with the given URI string.
        /// </summary>
        public QcServiceClient(string endpointConfigurationName, string remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        /// <summary>
        /// Same as the string overload, but takes the address as an EndpointAddress, which can also
        /// carry identity and headers.
        /// </summary>
        public QcServiceClient(string endpointConfigurationName, EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        /// <summary>
        /// Builds the channel entirely in code, so no configuration entry is needed; the binding
        /// and address must match what the service exposes.
        /// </summary>
        public QcServiceClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) 
            : base(binding, remoteAddress)
        {
        }
        #endregion

        #region Connectors Management

        /// <summary>
        /// Returns a List rather than an array because the signature has to match IQcService, which
        /// this class implements.
        /// </summary>
        public System.Collections.Generic.List<ConnectorInfo> EnumerateConnectors()
        {
            // Entry marker, paired with the closing brace written in finally, so each call shows
            // as one bracketed block in the debug log.
            log.Debug("{");
            try
            {
                // The first access to Channel creates the channel and the first call opens it.
                // Communication errors and service faults surface here and go to the catch below.
                return Channel.EnumerateConnectors();
            }
            catch (System.Exception exception)
            {
                // Logs the exception with an empty message and only at Debug level, so a failure
                // leaves no trace at higher levels unless the caller logs it.
                log.DebugException(string.Empty, exception);
                // A bare throw rethrows the same exception with its original stack trace, so
                // callers see the service fault or communication error unchanged; the wrapper only
                // observes.
                throw;
            }
            finally
            {
                // Runs after both a normal return and a rethrow, so every opening brace gets a
                // closing one; in the failing case the exception entry sits between them.
                log.Debug("}");
            }
        }


        /// <summary>
        /// Unlike its neighbours, this call has no logging wrapper, so an exception reaches the
        /// caller without any entry in this class's log.
        /// </summary>
        public ExtensionInfo[] EnumerateExtensions()
        {
            return Channel.EnumerateExtensions();
        }
        #endregion

        #region Connections Management

        /// <summary>
        /// Uses the same log-and-rethrow wrapper as EnumerateConnectors, and the array is returned
        /// exactly as the channel produced it.
        /// </summary>
        public Connection[] EnumerateConnections()
        {
            log.Debug("{");
            try
            {
                return Channel.EnumerateConnections();
            }
            catch (System.Exception exception)
            {
                log.DebugException(string.Empty, exception);
                throw;
            }
            finally
            {
                log.Debug("}");
            }
        }

        /// <summary>
        /// The id goes to the service unchanged; what comes back for an unknown id is decided by
        /// the service, not by this client.
        /// </summary>
        public Connection GetConnectionById(Guid id)
        {
            log.Debug("{");
            try
            {
                return Channel.GetConnectionById(id);
            }
            catch (System.Exception exception)
            {
                log.DebugException(string.Empty, exception);
                throw;
            }
            finally
            {
                log.Debug("}");
            }
        }

        /// <summary>
        /// The filter string is passed through with no client-side check, so a null or empty value
        /// reaches the service as given.
        /// </summary>
        public Connection[] GetConnectionsByNameFilter(string nameFilter)
        {
            log.Debug("{");
            try
            {
                return Channel.GetConnectionsByNameFilter(nameFilter);
            }
            catch (System.Exception exception)
            {
                log.DebugException(string.Empty, exception);
                throw;
            }
            finally
            {
                log.Debug("}");
            }
        }

        /// <summary>
        /// No result comes back, so on this side the only sign of failure is an exception rethrown
        /// from the wrapper.
        /// </summary>
        public void SaveConnection(Connection connection)
        {
            log.Debug("{");
            try
            {
                Channel.SaveConnection(connection);
            }
            catch (System.Exception exception)
            {
                log.DebugException(string.Empty, exception);
                throw;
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
                Channel.DeleteConnection(id);
            }
            catch (System.Exception exception)
            {
                log.DebugException(string.Empty, exception);
                throw;
            }
            finally
            {
                log.Debug("}");
            }
        }

        /// <summary>
        /// Returns the service's string for the given connection without logging; the client does
        /// not interpret or check that string.
        /// </summary>
        public string CheckRemoteConnectorSettings(Connection connection)
        {
            return Channel.CheckRemoteConnectorSettings(connection);
        }
        #endregion

        #region Workflows Management

        public Workflow[] EnumerateWorkflows()
        {
            log.Debug("{");
            try
            {
                return Channel.EnumerateWorkflows();
            }
            catch (System.Exception exception)
            {
                log.DebugException(string.Empty, exception);
                throw;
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
                return Channel.GetWorkflowById(id);
            }
            catch (System.Exception exception)
            {
                log.DebugException(string.Empty, exception);
                throw;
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
                return Channel.GetWorkflowsByNameFilter(nameFilter);
            }
            catch (System.Exception exception)
            {
                log.DebugException(string.Empty, exception);
                throw;
            }
            finally
            {
                log.Debug("}");
            }
        }

        public void SaveWorkflow(Workflow workflow)
        {
            log.Debug("{");
            try
            {
                Channel.SaveWorkflow(workflow);
            }
            catch (System.Exception exception)
            {
                log.DebugException(string.Empty, exception);
                throw;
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
                Channel.DeleteWorkflow(id);
            }
            catch (System.Exception exception)
            {
                log.DebugException(string.Empty, exception);
                throw;
            }
            finally
            {
                log.Debug("}");
            }
        }
        #endregion

        #region Workflow Schedulers Management

        /// <summary>
        /// Reads the schedule for one workflow. SaveWorkflowSchedule below is the matching call
        /// that sends a whole configuration object back.
        /// </summary>
        public WorkflowScheduleConfiguration GetWorkflowSchedule(Guid workflowId)
        {
            log.Debug("{");
            try
            {
                return Channel.GetWorkflowSchedule(workflowId);
            }
            catch (System.Exception exception)
            {
                log.DebugException(string.Empty, exception);
                throw;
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
                Channel.SaveWorkflowSchedule(scheduleConfig);
            }
            catch (System.Exception exception)
            {
                log.DebugException(string.Empty, exception);
                throw;
            }
            finally
            {
                log.Debug("}");
            }
        }

        /// <summary>
        /// Fetches every workflow schedule in one call; the client does no paging or filtering.
        /// </summary>
        public WorkflowScheduleConfiguration[] GetAllWorkflowSchedules()
        {
            log.Debug("{");
            try
            {
                return Channel.GetAllWorkflowSchedules();
            }
            catch (System.Exception exception)
            {
                log.DebugException(string.Empty, exception);
                throw;
            }
            finally
            {
                log.Debug("}");
            }
        }

        #endregion

        #region ConnectionsPairs Management

        public LinkedConnectionsPair[] EnumerateLinkedConnectionsPairs()
        {
            log.Debug("{");
            try
            {
                return Channel.EnumerateLinkedConnectionsPairs();
            }
            catch (System.Exception exception)
            {
                log.DebugException(string.Empty, exception);
                throw;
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
                return Channel.GetLinkedConnectionsPairById(id);
            }
            catch (System.Exception exception)
            {
                log.DebugException(string.Empty, exception);
                throw;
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
                Channel.SaveLinkedConnectionsPair(mappingConfig);
            }
            catch (System.Exception exception)
            {
                log.DebugException(string.Empty, exception);
                throw;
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
                Channel.DeleteLinkedConnectionsPair(id);
            }
            catch (System.Exception exception)
            {
                log.DebugException(string.Empty, exception);
                throw;
            }
            finally
            {
                log.Debug("}");
            }
        }
        #endregion

        #region Mapping Scheduling Management

        /// <summary>
        /// A mapping schedule is addressed by two ids together, the connections pair and the types
        /// pair, and both are sent as given in that order.
        /// </summary>
        public MappingScheduleConfiguration GetMappingSchedule(Guid connectionsPairId, Guid typesPairId)
        {
            log.Debug("{");
            try
            {
                return Channel.GetMappingSchedule(connectionsPairId, typesPairId);
            }
            catch (System.Exception exception)
            {
                log.DebugException(string.Empty, exception);
                throw;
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
                Channel.SaveMappingSchedule(scheduleConfig);
            }
            catch (System.Exception exception)
            {
                log.DebugException(string.Empty, exception);
                throw;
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
                return Channel.GetAllMappingSchedules();
            }
            catch (System.Exception exception)
            {
                log.DebugException(string.Empty, exception);
                throw;
            }
            finally
            {
                log.Debug("}");
            }
        }

        #endregion

        #region Workflow Runs Control

        /// <summary>
        /// stepsFilter and commitChanges go to the service unchanged, and the client does not check
        /// the list for null or duplicates. The long result is returned without being stored, so a
        /// caller that later needs StopWorkflowRun or CommitWorkflowRun must keep it.
        /// </summary>
        public long StartWorkflowRun(Guid workflowId, IList<Guid> stepsFilter, bool commitChanges)
        {
            log.Debug("{");
            try
            {
                return Channel.StartWorkflowRun(workflowId, stepsFilter, commitChanges);

            }
            catch (System.Exception exception)
            {
                log.DebugException(string.Empty, exception);
                throw;
            }
            finally
            {
                log.Debug("}");
            }
        }

        /// <summary>
        /// Takes a long run id and reports no outcome, so the caller learns of a rejected id only
        /// through a rethrown exception.
        /// </summary>
        public void StopWorkflowRun(long runId)
        {
            log.Debug("{");
            try
            {
                Channel.StopWorkflowRun(runId);
            }
            catch (System.Exception exception)
            {
                log.DebugException(string.Empty, exception);
                throw;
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
                Channel.CommitWorkflowRun(runId);
            }
            catch (System.Exception exception)
            {
                log.DebugException(string.Empty, exception);
                throw;
            }
            finally
            {
                log.Debug("}");
            }
        }

        #endregion

        #region Mapping Runs Control

        /// <summary>
        /// Same shape as StartWorkflowRun, but keyed by the connections pair and the types pair
        /// instead of a workflow id.
        /// </summary>
        public long StartMappingRun(Guid connectionsPairId, Guid typesPairId, bool commitChanges)
        {
            log.Debug("{");
            try
            {
                return Channel.StartMappingRun(connectionsPairId, typesPairId, commitChanges);
            }
            catch (System.Exception exception)
            {
                log.DebugException(string.Empty, exception);
                throw;
            }
            finally
            {
                log.Debug("}");
            }
        }

        /// <summary>
        /// Takes no commitChanges flag, unlike StartMappingRun; the forwarding and logging are
        /// otherwise the same.
        /// </summary>
        public long StartUnmappingRun(Guid connectionsPairId, Guid typesPairId)
        {
            log.Debug("{");
            try
            {
                return Channel.StartUnmappingRun(connectionsPairId, typesPairId);
            }
            catch (System.Exception exception)
            {
                log.DebugException(string.Empty, exception);
                throw;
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
                Channel.StopMappingRun(runId);
            }
            catch (System.Exception exception)
            {
                log.DebugException(string.Empty, exception);
                throw;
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
                Channel.CommitMappingRun(runId);
            }
            catch (System.Exception exception)
            {
                log.DebugException(string.Empty, exception);
                throw;
            }
            finally
            {
                log.Debug("}");
            }
        }
        #endregion

        #region Single Object Runs

        /// <summary>
        /// Sends one SystemEntry together with the workflow and step ids and returns the service's
        /// SystemEntry. There is no logging wrapper, so failures propagate unlogged.
        /// </summary>
        public JalneBex.ConnectorModel.SystemEntry RunWorkflowStepWithObject(Guid workflowId, Guid workflowStepId, JalneBex.ConnectorModel.SystemEntry sourceObject)
        {
            return Channel.RunWorkflowStepWithObject(workflowId, workflowStepId, sourceObject);
        }

        /// <summary>
        /// sourceConnectionId is a separate argument from connectionsPairId; both go to the service
        /// unchanged along with the entry.
        /// </summary>
        public JalneBex.ConnectorModel.SystemEntry GetMappedObject(Guid connectionsPairId, Guid typesPairId, JalneBex.ConnectorModel.SystemEntry sourceObject, Guid sourceConnectionId)
        {
            return Channel.GetMappedObject(connectionsPairId, typesPairId, sourceObject, sourceConnectionId);
        }

        #endregion

        #region Mapping Manual Operations Control

        /// <summary>
        /// The operation is typed as an interface, so its runtime type must be one the channel's
        /// serializer can handle, or the call fails before it reaches the service.
        /// </summary>
        public void SaveManualMappingOperation(long mappingRunId, IMappingOperation operation)
        {
            log.Debug("{");
            try
            {
                Channel.SaveManualMappingOperation(mappingRunId, operation);
            }
            catch (System.Exception exception)
            {
                log.DebugException(string.Empty, exception);
                throw;
            }
            finally
            {
                log.Debug("}");
            }
        }

        /// <summary>
        /// Takes the same two arguments as SaveManualMappingOperation. The client keeps no record
        /// of saved operations, so the caller decides which one to undo.
        /// </summary>
        public void UndoMappingOperation(long mappingRunId, IMappingOperation operation)
        {
            log.Debug("{");
            try
            {
                Channel.UndoMappingOperation(mappingRunId, operation);
            }
            catch (System.Exception exception)
            {
                log.DebugException(string.Empty, exception);
                throw;
            }
            finally
            {
                log.Debug("}");
            }
        }

        #endregion

        #region Clear Sync History Configuration Management

        /// <summary>
        /// This call and SaveScheduleClearSyncHistoryConfig forward without the logging wrapper.
        /// </summary>
        public ClearSyncHistoryConfiguration GetScheduleClearSyncHistoryConfig()
        {
            return Channel.GetScheduleClearSyncHistoryConfig();
        }

        public void SaveScheduleClearSyncHistoryConfig(ClearSyncHistoryConfiguration configuration)
        {
            Channel.SaveScheduleClearSyncHistoryConfig(configuration);
        }
        #endregion
        
        #region Mail Configuration

        /// <summary>
        /// The mail configuration calls are plain pass-throughs as well, with no entry, exit or
        /// exception logging.
        /// </summary>
        public EmailConfig[] EnumerateMailConfigs()
        {
            return Channel.EnumerateMailConfigs();
        }

        public void SaveMailConfig(EmailConfig config)
        {
            Channel.SaveMailConfig(config);
        }

        #endregion

        #region Licensing
        /// <summary>
        /// The declared type is IEnumerable, but the collection the channel produces is returned
        /// directly; nothing is copied or enumerated here.
        /// </summary>
        public IEnumerable<ConnectionLicenseInformation> GetLicenseInformation()
        {
            log.Debug("{");
            try
            {
                return Channel.GetLicenseInformation();
            }
            catch (System.Exception exception)
            {
                log.DebugException(string.Empty, exception);
                throw;
            }
            finally
            {
                log.Debug("}");
            }
        }
        #endregion

        /// <summary>
        /// Rules come back keyed by Guid, and the client neither rebuilds nor validates the
        /// dictionary.
        /// </summary>
        public Dictionary<Guid, PasswordSynchronizationRule> GetPasswordSynchronizationRules()
        {
            log.Debug("{");
            try
            {
                return Channel.GetPasswordSynchronizationRules();
            }
            catch (System.Exception exception)
            {
                log.DebugException(string.Empty, exception);
                throw;
            }
            finally
            {
                log.Debug("}");
            }
        }

        /// <summary>
        /// Sends a single rule through the same log-and-rethrow wrapper used by the connection and
        /// workflow calls.
        /// </summary>
        public void SavePasswordSynchronizationRule(PasswordSynchronizationRule rule)
        {
            log.Debug("{");
            try
            {
                Channel.SavePasswordSynchronizationRule(rule);
            }
            catch (System.Exception exception)
            {
                log.DebugException(string.Empty, exception);
                throw;
            }
            finally
            {
                log.Debug("}");
            }
        }

        /// <summary>
        /// Takes only the rule id; nothing else about the rule is sent to the service.
        /// </summary>
        public void DeletePasswordSynchronizationRule(Guid ruleId)
        {
            log.Debug("{");
            try
            {
                Channel.DeletePasswordSynchronizationRule(ruleId);
            }
            catch (System.Exception exception)
            {
                log.DebugException(string.Empty, exception);
                throw;
            }
            finally
            {
                log.Debug("}");
            }
        }
    }
}
