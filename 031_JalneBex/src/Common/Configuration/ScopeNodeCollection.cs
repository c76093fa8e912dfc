using System;
using JalneBex.Common.Collections;

namespace JalneBex.Common.Configuration
{
    /// <summary>
    /// Collection of ScopeNode
    /// </summary>
    public class ScopeNodeCollection : DenyNullsKeyedCollection<string, ScopeNode>
    {
        /// <summary>
        /// Builds an empty collection, where id is container's id property
        /// </summary>
        public ScopeNodeCollection()
            : base(node => node.Container.ContainerId)
        {
        }

        /// <summary>
        /// Checks the item is not null and its container is not null either
        /// </summary>
        /// <param name="item"></param>
        protected override void ValidateItem(ScopeNode item)
        {
            // The base check rejects null items; the container is checked next because the key
            // selector reads node.Container.ContainerId.
            base.ValidateItem(item);
            if (item.Container == null)
            {
                throw new ArgumentException("invalid scope node", "item.Container");
            }
        }
    }
}
