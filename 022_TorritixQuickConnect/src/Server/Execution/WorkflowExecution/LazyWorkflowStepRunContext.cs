/*
 * Wraps another step run context so that each resource it hands out is requested from the inner
 * context only once. Plain values such as ids, names, times and counters are forwarded on every
 * read. The execution storage, both connectors, both connector spaces and the mapping storage are
 * fetched on first read and kept. Shared mapping sub-storage arrays are kept per linked object
 * types pair id. SetItem and GetItem go straight to the inner context and keep nothing here.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.ConnectorSpace;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.MappingStorage;

namespace Torritix.QuickConnect.Server.Execution.WorkflowExecution
{
    #region Implementation
    internal class LazyWorkflowStepRunContext : IWorkflowStepRunContext, IDynamicRunContext
    {
        /// <summary>
        /// Every member ends up reading from this context, either on each access or once.
        /// </summary>
        private readonly IWorkflowStepRunContext innerRunContext;
        private IWorkflowStepExecutionStorage executionStorage;
        private IQcConnectorConnection sourceConnector;
        private IQcConnectorConnection targetConnector;
        private IConnectorSpace sourceConnectorSpace;
        private IConnectorSpace targetConnectorSpace;
        private IMappingStorage mappingStorage;
        /// <summary>
        /// Unlike the property fields, this map can hold null: if the inner context returns a null
        /// array for an id, the null is stored and returned again without asking the inner context.
        /// </summary>
        private Dictionary<Guid, ISharedMappingSubStorage[]> sharedMappingSubStorages = new Dictionary<Guid, ISharedMappingSubStorage[]>();

        public LazyWorkflowStepRunContext(IWorkflowStepRunContext runContext)
        {
            innerRunContext = runContext;
        }
        #endregion

        #region IWorkflowStepRunContext implementation

        /// <summary>
        /// Reads like this one are forwarded on every access, and no copy is kept.
        /// </summary>
        public long WorkflowRunId
        {
            get { return innerRunContext.WorkflowRunId; }
        }

        public long StepRunId
        {
            get { return innerRunContext.StepRunId; }
        }

        public DateTime StartTime
        {
            get { return innerRunContext.StartTime; }
        }

        public ExecutionMode Mode
        {
            get { return innerRunContext.Mode; }
        }

        public Guid ServiceId
        {
            get { return innerRunContext.ServiceId; }
        }

        public string ServiceName
        {
            get { return innerRunContext.ServiceName; }
        }

        public WorkflowStep StepConfig
        {
            get { return innerRunContext.StepConfig; }
        }

        public string SourceConnectionName
        {
            get { return innerRunContext.SourceConnectionName; }
        }

        public string TargetConnectionName
        {
            get { return innerRunContext.TargetConnectionName; }
        }

        public QcCounterCollection InitialCounters
        {
            get { return innerRunContext.InitialCounters; }
        }

        public IWorkflowStepExecutionStorage ExecutionStorage
        {
            get
            {
                // The null check serves as the "not fetched yet" flag, so a null from the inner
                // context is not remembered and the next read asks again. The other five resource
                // properties follow the same rule.
                if (this.executionStorage == null)
                {
                    this.executionStorage = innerRunContext.ExecutionStorage;
                }
                return this.executionStorage;
            }
        }

        public IQcConnectorConnection SourceConnector
        {
            get
            {
                // Keeping the reference means later reads return this same instance, even if the
                // inner context would now hand back a different one.
                if (this.sourceConnector == null)
                {
                    this.sourceConnector = innerRunContext.SourceConnector;
                }
                return this.sourceConnector;
            }
        }

        public IQcConnectorConnection TargetConnector
        {
            get
            {
                if (this.targetConnector == null)
                {
                    this.targetConnector = innerRunContext.TargetConnector;
                }
                return this.targetConnector;
            }
        }

        public IConnectorSpace SourceConnectorSpace
        {
            get
            {
                if (this.sourceConnectorSpace == null)
                {
                    this.sourceConnectorSpace = innerRunContext.SourceConnectorSpace;
                }
                return this.sourceConnectorSpace;
            }
        }

        public IConnectorSpace TargetConnectorSpace
        {
            get
            {
                if (this.targetConnectorSpace == null)
                {
                    this.targetConnectorSpace = innerRunContext.TargetConnectorSpace;
                }
                return this.targetConnectorSpace;
            }
        }

        public IMappingStorage MappingStorage
        {
            get
            {
                if (this.mappingStorage == null)
                {
                    this.mappingStorage = innerRunContext.MappingStorage;
                }
                return this.mappingStorage;
            }
        }

        /// <summary>
        /// The lookup key is linkedObjectTypesPair.Id, so two pair objects with equal ids share one
        /// entry.
        /// </summary>
        public ISharedMappingSubStorage[] GetSharedMappingSubStorages(LinkedObjectTypesPair linkedObjectTypesPair)
        {
            ISharedMappingSubStorage[] sharedMappingSubStorages = null;
            if (!this.sharedMappingSubStorages.TryGetValue(linkedObjectTypesPair.Id, out sharedMappingSubStorages))

            {
                sharedMappingSubStorages = this.innerRunContext.GetSharedMappingSubStorages(linkedObjectTypesPair);
                this.sharedMappingSubStorages[linkedObjectTypesPair.Id] = sharedMappingSubStorages;
            }
            return sharedMappingSubStorages;
        }

        /// <summary>
        /// Items are not kept here. Both SetItem and GetItem defer to the inner context, so its
        /// storage rules apply.
        /// </summary>
        public void SetItem(string itemId, object item)
        {
            innerRunContext.SetItem(itemId, item);
        }

        public object GetItem(string itemId)
        {
            return innerRunContext.GetItem(itemId);
        }
        #endregion  
    }
}
