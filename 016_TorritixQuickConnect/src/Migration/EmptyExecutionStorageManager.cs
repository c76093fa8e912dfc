/*
 * Implements IExecutionStorageManager with no storage behind it. Lookups report nothing,
 * enumerations are empty and removals do nothing, so code that only reads or cleans up storage can
 * run against it. Creating storage throws.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.Migration
{
    class EmptyExecutionStorageManager: IExecutionStorageManager
    {
        public IWorkflowStepExecutionStorage CreateNewWorkflowStepExecutionStorage(long workflowRunId, long stepRunId, IWorkflowStepRunConfiguration runConfiguration)
        {
            // Any request to create workflow step storage fails here.
            throw new NotImplementedException();
        }

        public IWorkflowStepExecutionStorage GetWorkflowStepExecutionStorage(long workflowRunId, long stepRunId)
        {
            // Returns null rather than throwing, which matches
            // IsWorkflowStepExecutionStorageExists reporting false.
            return null;
        }

        public bool IsWorkflowStepExecutionStorageExists(long workflowRunId, long stepRunId)
        {
            return false;
        }

        public IEnumerable<IWorkflowStepExecutionStorage> EnumerateAllWorkflowStepExecutionStorages()
        {
            // Enumerating yields no items.
            return EmptyArray<IWorkflowStepExecutionStorage>.Instance;
        }

        /// <summary>
        /// Nothing is ever stored, so removal has nothing to do and succeeds for any ids.
        /// </summary>
        public void RemoveWorkflowStepExecutionStorage(long workflowRunId, long stepRunId)
        {
        }

        public IMappingExecutionStorage CreateNewMappingExecutionStorage(long runId, IMappingRunConfiguration runConfiguration)
        {
            // Any request to create mapping storage fails, just as for workflow step storage.
            throw new NotImplementedException();
        }

        public IMappingExecutionStorage GetMappingExecutionStorage(long runId)
        {
            return null;
        }

        public bool IsMappingExecutionStorageExists(long runId)
        {
            return false;
        }

        public IEnumerable<IMappingExecutionStorage> EnumerateAllMappingExecutionStorages()
        {
            return EmptyArray<IMappingExecutionStorage>.Instance;
        }

        public void RemoveMappingExecutionStorage(long runId)
        {
        }
    }
}
