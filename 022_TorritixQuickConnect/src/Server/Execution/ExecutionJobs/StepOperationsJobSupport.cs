using System;
using System.Collections.Generic;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.Server.Calculators;
using Torritix.QuickConnect.Server.Execution.WorkflowExecution;
using Torritix.QuickConnect.Server.Extensions;
using Torritix.QuickConnect.Server.OperationAppliers;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Server.Execution.ExecutionJobs
{
    /// <summary>
    /// Builds the source and target connection contexts of a workflow step from its run
    /// configuration, connectors, connector spaces and import storages.
    /// </summary>
    internal static class StepConnectionContexts
    {
        public static ConnectionContext CreateSource(IWorkflowStepRunContext stepRunContext, IList<IWorkflowStepExecutionStorage> previouslyExecutedStepsStorages)
        {
            IWorkflowStepRunConfiguration runConfig = stepRunContext.ExecutionStorage.RunConfiguration;
            var schemaProvider = new DictionaryBasedUsedSchemaProvider(runConfig.SourceUsedAttributes, runConfig.SourceAttributesForImport, runConfig.SourceConnection.UniqueIdAttributes);
            var cache = new ConnectionCache(stepRunContext.SourceConnectorSpace, stepRunContext.ExecutionStorage.SourceImportStorage, previouslyExecutedStepsStorages);
            return new ConnectionContext(runConfig.SourceConnection, runConfig.SourceConnectorConfig, stepRunContext.SourceConnector, schemaProvider, cache);
        }

        public static ConnectionContext CreateTarget(IWorkflowStepRunContext stepRunContext, IList<IWorkflowStepExecutionStorage> previouslyExecutedStepsStorages)
        {
            IWorkflowStepRunConfiguration runConfig = stepRunContext.ExecutionStorage.RunConfiguration;
            var schemaProvider = new DictionaryBasedUsedSchemaProvider(runConfig.TargetUsedAttributes, runConfig.TargetAttributesForImport, runConfig.TargetConnection.UniqueIdAttributes);
            var cache = new ConnectionCache(stepRunContext.TargetConnectorSpace, stepRunContext.ExecutionStorage.TargetImportStorage, previouslyExecutedStepsStorages);
            return new ConnectionContext(runConfig.TargetConnection, runConfig.TargetConnectorConfig, stepRunContext.TargetConnector, schemaProvider, cache);
        }
    }

    /// <summary>
    /// Keeps the reference values and nested operations of calculated operations in the step's
    /// execution storage, and reads them back for the appliers.
    /// </summary>
    internal class WorkflowStepOperationDetails : IOperationDetailsKeeper, IOperationDetailsProvider
    {
        private readonly IWorkflowStepOperations operations;

        public WorkflowStepOperationDetails(IWorkflowStepOperations operations)
        {
            this.operations = operations;
        }

        public void KeepReferenceOperationValues(IOperation rootOperation, string refAttrName, IEnumerable<IRefAttributeOperationValue> values)
        {
            this.operations.SaveReferenceOperationValues(rootOperation, refAttrName, values);
        }

        public void KeepBackSyncReferenceOperationValues(IOperation rootOperation, string refAttrName, IEnumerable<IRefAttributeOperationValue> values)
        {
            this.operations.SaveBackSyncReferenceOperationValues(rootOperation, refAttrName, values);
        }

        public void KeepNestedOperations(IOperation parentOperation, string cookie, IEnumerable<IOperation> nestedOperations)
        {
            this.operations.SaveNestedOperations(parentOperation, cookie, nestedOperations);
        }

        public IEnumerable<SystemEntry> GetReferenceOperationValues(IOperation rootOperation, string refAttrName, QcAttributeOperation attributeOperation)
        {
            return this.operations.GetReferenceOperationValues(rootOperation, refAttrName, attributeOperation);
        }

        public IEnumerable<SystemEntry> GetBackSyncReferenceOperationValues(IOperation rootOperation, string refAttrName, QcAttributeOperation attributeOperation)
        {
            return this.operations.GetBackSyncReferenceOperationValues(rootOperation, refAttrName, attributeOperation);
        }

        public IEnumerable<IRefAttributeOperationValue> GetReferenceOperationValues(IOperation rootOperation, string refAttrName)
        {
            return this.operations.GetReferenceOperationValues(rootOperation, refAttrName);
        }

        public IEnumerable<IRefAttributeOperationValue> GetBackSyncReferenceOperationValues(IOperation rootOperation, string refAttrName)
        {
            return this.operations.GetBackSyncReferenceOperationValues(rootOperation, refAttrName);
        }

        public IEnumerable<IOperation> GetNestedOperations(IOperation parentOperation, string cookie)
        {
            return this.operations.GetNestedOperations(parentOperation, cookie);
        }
    }

    /// <summary>
    /// Counts of the operations calculated for a step: operations to apply and operations whose
    /// calculation failed.
    /// </summary>
    public class CalculateOperationsJobStatus : CompletableJobStatus
    {
        public int Operations;

        public int CreationErrors;

        public override IEnumerable<IQcCounter> Counters
        {
            get
            {
                yield return new QcCounterImpl(WellKnownCounterDescriptors.TestModeOperationsCounterDescriptor, this.Operations, this.Complete, true);
                yield return new QcCounterImpl(WellKnownCounterDescriptors.OperationCreationErrorsCounterDescriptor, this.CreationErrors, this.Complete, true);
            }
        }
    }
}
