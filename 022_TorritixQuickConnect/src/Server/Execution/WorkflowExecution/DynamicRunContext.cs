/*
 * Keyed bag of run items. SetItem overwrites any earlier value for the key, and GetItem returns
 * null for an unknown key, so a stored null and a missing key look the same.
 */
using System.Collections.Generic;

namespace Torritix.QuickConnect.Server.Execution.WorkflowExecution
{
    class DynamicRunContext : IDynamicRunContext
    {
        private Dictionary<string, object> items = new Dictionary<string, object>();

        public void SetItem(string itemId, object item)
        {
            this.items[itemId] = item;
        }

        public object GetItem(string itemId)
        {
            object result = null;

            this.items.TryGetValue(itemId, out result);

            return result;
        }
    }
}
