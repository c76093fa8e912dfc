/*
 * Runs a set of extension commands as one pipe for a workflow step. Before running, it gathers
 * everything the extensions may need into a WellKnownExtensionVars. For both the source and target
 * side this is a schema provider over the run configuration's used, importable and unique id
 * attributes, a cache over the connector space and import storage, and a connection context tying
 * these to the connection, its connector config and the live connector. Workflow and step
 * summaries are added only when the matching status is available.
 */
namespace Torritix.QuickConnect.Server.Execution.ExecutionJobs
{
    using Calculators;

    using ExecutionBase;

    using ConnectorSpace;

    using ExecutionStorage;

    using Extensions;

    using NLog;

    using ServiceModel;
    using ServiceModel.Internal;

    using UnifiedConnectorModel;

    using WorkflowExecution;

    internal class ExecuteExtensionsJob : ExecutionBaseImpl
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private ExtensionCommand[] commands;
        private IWorkflowRunContext workflowRunContext;
        private IWorkflowStepRunContext stepRunContext;

        public ExecuteExtensionsJob(ExtensionCommand[] commands, IWorkflowRunContext workflowRunContext, IWorkflowStepRunContext stepRunContext)
        {
            this.commands = commands;
            this.workflowRunContext = workflowRunContext;
            this.stepRunContext = stepRunContext;
        }

        public override void Execute()
        {
            if (!this.shouldStop)
            {
                // The processor sits in a using block, so it is disposed when the pipe finishes or
                // throws.
                using (QcExtensionCommandProcessor commandProcessor = new QcExtensionCommandProcessor())
                {
                     // Statuses are read through accessors over the run contexts just before the
                     // pipe runs; either may come back null, which CreateVars allows for.
                     var newArgs = CreateVars(
                        this.stepRunContext,
                        new WorkflowDynamicContextAccessor(this.workflowRunContext).GetWorkflowStatus(),
                        new WorkflowStepDynamicContextAccessor(this.stepRunContext).GetWorkflowStepStatus());
                    
                    // Each command's results go to a fresh QcExtensionResultConsumer, to which the
                    // job keeps no reference after the call.
                    commandProcessor.GetPipe(this.commands).Execute(newArgs, new QcExtensionResultConsumer());
                }
            }
        }

        private static WellKnownExtensionVars CreateVars(
            IWorkflowStepRunContext runContext, WorkflowStatus workflowStatus, WorkflowStepStatus workflowStepStatus)
        {
            DictionaryBasedUsedSchemaProvider sourceSchemaProvider = new DictionaryBasedUsedSchemaProvider(
                runContext.ExecutionStorage.RunConfiguration.SourceUsedAttributes, 
                runContext.ExecutionStorage.RunConfiguration.SourceAttributesForImport, 
                runContext.ExecutionStorage.RunConfiguration.SourceConnection.UniqueIdAttributes);
            
            DictionaryBasedUsedSchemaProvider targetSchemaProvider = new DictionaryBasedUsedSchemaProvider(
                runContext.ExecutionStorage.RunConfiguration.TargetUsedAttributes, 
                runContext.ExecutionStorage.RunConfiguration.TargetAttributesForImport, 
                runContext.ExecutionStorage.RunConfiguration.TargetConnection.UniqueIdAttributes);
            
            // Both caches get null as the third argument; the source and target caches differ only
            // in which connector space and import storage they wrap.
            ConnectionCache sourceCache = new ConnectionCache(
                runContext.SourceConnectorSpace, 
                runContext.ExecutionStorage.SourceImportStorage, 
                null);
            
            ConnectionCache targetCache = new ConnectionCache(
                runContext.TargetConnectorSpace, 
                runContext.ExecutionStorage.TargetImportStorage, 
                null);
            
            ConnectionContext sourceConnectionContext = new ConnectionContext(
                runContext.ExecutionStorage.RunConfiguration.SourceConnection,
                runContext.ExecutionStorage.RunConfiguration.SourceConnectorConfig,
                runContext.SourceConnector,
                sourceSchemaProvider,
                sourceCache);

            ConnectionContext targetConnectionContext = new ConnectionContext(
                runContext.ExecutionStorage.RunConfiguration.TargetConnection,
                runContext.ExecutionStorage.RunConfiguration.TargetConnectorConfig,
                runContext.TargetConnector,
                targetSchemaProvider,
                targetCache);
        
            // The step summary needs both statuses, and the details need the step summary. For
            // example, a workflow status with a null step status gives a run summary but a null
            // step summary and null details.
            var runSummary = workflowStatus != null ? new ExtensionQcWorkflowRunSummary(workflowStatus) : null;
            var stepRunSummary = workflowStatus != null && workflowStepStatus != null ? 
                new ExtensionQcWorkflowStepRunSummary(workflowStatus, workflowStepStatus) : null;
            
            var details = stepRunSummary != null
                ? new QcWorkflowStepRunDetailsProvider(new ExtensionQcSyncHistoryManager(), stepRunSummary)
                : null;

            return new WellKnownExtensionVars(
                new WorkflowStepVars(
                    sourceConnectionContext,
                    targetConnectionContext,
                    runSummary,
                    stepRunSummary,
                    details));
        }
    }
}
