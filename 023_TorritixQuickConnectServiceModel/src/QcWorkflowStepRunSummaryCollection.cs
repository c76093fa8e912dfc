/*
 * Keys workflow step run summaries by StepId. Adding a second summary with the same StepId throws,
 * both in Add and part-way through AddRange.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Torritix.QuickConnect.ServiceModel
{
    internal class QcWorkflowStepRunSummaryCollection : KeyedCollection<Guid, QcWorkflowStepRunSummary>
    {
        public bool TryGetValue(Guid key, out QcWorkflowStepRunSummary value)
        {
            // KeyedCollection builds its lookup dictionary lazily, so it can be null while the
            // collection is empty; that case returns false with value null.
            var dictionary = Dictionary;
            if (dictionary == null)
            {
                value = null;
                return false;
            }

            return dictionary.TryGetValue(key, out value);
        }

        public void AddRange(IEnumerable<QcWorkflowStepRunSummary> source)
        {
            // Items are added in order, so a duplicate key throws after the earlier items have
            // already been added.
            foreach (var step in source)
            {
                Add(step);
            }
        }
        protected override Guid GetKeyForItem(QcWorkflowStepRunSummary item)
        {
            return item.StepId;
        }
    }
}
