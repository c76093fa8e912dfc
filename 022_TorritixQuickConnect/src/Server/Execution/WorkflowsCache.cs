/*
 * Holds a fixed set of workflows keyed by Id, offering lookup by id and enumeration over all of
 * them. The set is fixed when the cache is constructed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Torritix.QuickConnect.ConnectorSpace;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server.Execution
{
    internal class WorkflowsCache : IEnumerable<Workflow>
    {
        private readonly IDictionary<Guid, Workflow> allWorkflows;

        public WorkflowsCache(Workflow[] allWorkflows)
        {
            // Duplicate workflow ids make Dictionary.Add throw ArgumentException, and a null array
            // fails at Length.
            this.allWorkflows = new Dictionary<Guid, Workflow>(allWorkflows.Length);
            foreach (Workflow workflow in allWorkflows)
            {
                this.allWorkflows.Add(workflow.Id, workflow);
            }
        }

        public Workflow GetWorkflow(Guid workflowId)
        {
            Workflow workflow = null;
            // An unknown id is reported with an InvalidOperationException that names the id, never
            // as null.
            if (!allWorkflows.TryGetValue(workflowId, out workflow))
                throw new InvalidOperationException(string.Format("Workflow with id '{0}' is not found.", workflowId));
            return workflow;
        }

        #region Implementation of IEnumerable

        public IEnumerator<Workflow> GetEnumerator()
        {
            return allWorkflows.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
