// WCF client proxy of IQcService: every operation forwards to the channel.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    public class QcServiceClient : ClientBase<IQcService>, IQcService
    {
        public QcServiceClient(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {
        }

        public QcServiceClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public List<QcConnectorInfo> EnumerateConnectors()
        {
            return Channel.EnumerateConnectors();
        }

        public Connection[] EnumerateConnections()
        {
            return Channel.EnumerateConnections();
        }

        public Connection GetConnectionById(Guid id)
        {
            return Channel.GetConnectionById(id);
        }

        public Connection[] GetConnectionsByNameFilter(string nameFilter)
        {
            return Channel.GetConnectionsByNameFilter(nameFilter);
        }

        public void SaveConnection(Connection connection)
        {
            Channel.SaveConnection(connection);
        }

        public void DeleteConnection(Guid id)
        {
            Channel.DeleteConnection(id);
        }

        public Workflow[] EnumerateWorkflows()
        {
            return Channel.EnumerateWorkflows();
        }

        public Workflow GetWorkflowById(Guid id)
        {
            return Channel.GetWorkflowById(id);
        }

        public Workflow[] GetWorkflowsByNameFilter(string nameFilter)
        {
            return Channel.GetWorkflowsByNameFilter(nameFilter);
        }

        public void SaveWorkflow(Workflow workflow)
        {
            Channel.SaveWorkflow(workflow);
        }

        public void DeleteWorkflow(Guid id)
        {
            Channel.DeleteWorkflow(id);
        }

        public WorkflowScheduleConfiguration GetWorkflowSchedule(Guid workflowId)
        {
            return Channel.GetWorkflowSchedule(workflowId);
        }

        public void SaveWorkflowSchedule(WorkflowScheduleConfiguration scheduleConfig)
        {
            Channel.SaveWorkflowSchedule(scheduleConfig);
        }

        public WorkflowScheduleConfiguration[] GetAllWorkflowSchedules()
        {
            return Channel.GetAllWorkflowSchedules();
        }

        public LinkedConnectionsPair[] EnumerateLinkedConnectionsPairs()
        {
            return Channel.EnumerateLinkedConnectionsPairs();
        }

        public LinkedConnectionsPair GetLinkedConnectionsPairById(Guid id)
        {
            return Channel.GetLinkedConnectionsPairById(id);
        }

        public void SaveLinkedConnectionsPair(LinkedConnectionsPair mappingConfig)
        {
            Channel.SaveLinkedConnectionsPair(mappingConfig);
        }

        public void DeleteLinkedConnectionsPair(Guid id)
        {
            Channel.DeleteLinkedConnectionsPair(id);
        }

        public MappingScheduleConfiguration GetMappingSchedule(Guid connectionsPairId, Guid typesPairId)
        {
            return Channel.GetMappingSchedule(connectionsPairId, typesPairId);
        }

        public void SaveMappingSchedule(MappingScheduleConfiguration scheduleConfig)
        {
            Channel.SaveMappingSchedule(scheduleConfig);
        }

        public MappingScheduleConfiguration[] GetAllMappingSchedules()
        {
            return Channel.GetAllMappingSchedules();
        }

        public EmailConfig[] EnumerateMailConfigs()
        {
            return Channel.EnumerateMailConfigs();
        }

        public void SaveMailConfig(EmailConfig config)
        {
            Channel.SaveMailConfig(config);
        }

        public void DeleteMailConfig(Guid id)
        {
            Channel.DeleteMailConfig(id);
        }

        public long StartWorkflowRun(Guid workflowId, IList<Guid> stepsFilter, bool commitChanges)
        {
            return Channel.StartWorkflowRun(workflowId, stepsFilter, commitChanges);
        }

        public long StartWorkflowQuickRun(Guid workflowId, IList<Guid> stepsFilter, bool commitChanges)
        {
            return Channel.StartWorkflowQuickRun(workflowId, stepsFilter, commitChanges);
        }

        public void StopWorkflowRun(long runId)
        {
            Channel.StopWorkflowRun(runId);
        }

        public void CommitWorkflowRun(long runId)
        {
            Channel.CommitWorkflowRun(runId);
        }

        public SystemEntry RunWorkflowStepWithObject(Guid workflowId, Guid workflowStepId, SystemEntry sourceObject)
        {
            return Channel.RunWorkflowStepWithObject(workflowId, workflowStepId, sourceObject);
        }

        public long StartMappingRun(Guid connectionsPairId, Guid typesPairId, bool commitChanges)
        {
            return Channel.StartMappingRun(connectionsPairId, typesPairId, commitChanges);
        }

        public long StartQuickMappingRun(Guid connectionsPairId, Guid typesPairId, bool commitChanges)
        {
            return Channel.StartQuickMappingRun(connectionsPairId, typesPairId, commitChanges);
        }

        public long StartUnmappingRun(Guid connectionsPairId, Guid typesPairId)
        {
            return Channel.StartUnmappingRun(connectionsPairId, typesPairId);
        }

        public void StopMappingRun(long runId)
        {
            Channel.StopMappingRun(runId);
        }

        public void CommitMappingRun(long runId)
        {
            Channel.CommitMappingRun(runId);
        }

        public void SaveManualMappingOperation(long mappingRunId, IMappingOperation operation)
        {
            Channel.SaveManualMappingOperation(mappingRunId, operation);
        }

        public void UndoMappingOperation(long mappingRunId, IMappingOperation operation)
        {
            Channel.UndoMappingOperation(mappingRunId, operation);
        }

        public SystemEntry GetMappedObject(Guid connectionsPairId, Guid typesPairId, SystemEntry sourceObject, Guid sourceConnectionId)
        {
            return Channel.GetMappedObject(connectionsPairId, typesPairId, sourceObject, sourceConnectionId);
        }

        public ClearSyncHistoryConfiguration GetScheduleClearSyncHistoryConfig()
        {
            return Channel.GetScheduleClearSyncHistoryConfig();
        }

        public void SaveScheduleClearSyncHistoryConfig(ClearSyncHistoryConfiguration configuration)
        {
            Channel.SaveScheduleClearSyncHistoryConfig(configuration);
        }

        public IEnumerable<ConnectionLicenseInformation> GetLicenseInformation()
        {
            return Channel.GetLicenseInformation();
        }

        public Dictionary<Guid, PasswordSynchronizationRule> GetPasswordSynchronizationRules()
        {
            return Channel.GetPasswordSynchronizationRules();
        }

        public void SavePasswordSynchronizationRule(PasswordSynchronizationRule rule)
        {
            Channel.SavePasswordSynchronizationRule(rule);
        }

        public void DeletePasswordSynchronizationRule(Guid ruleId)
        {
            Channel.DeletePasswordSynchronizationRule(ruleId);
        }

        public ExtensionInfo[] EnumerateExtensions()
        {
            return Channel.EnumerateExtensions();
        }

        public string CheckRemoteConnectorSettings(Connection connection)
        {
            return Channel.CheckRemoteConnectorSettings(connection);
        }
    }
}
