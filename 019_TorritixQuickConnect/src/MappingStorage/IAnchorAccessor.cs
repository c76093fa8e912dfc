using System;

namespace Torritix.QuickConnect.MappingStorage
{
    /// <summary>
    /// Defines accessor to keep int tis own object anchors for connection ids
    /// </summary>
    public interface IAnchorAccessor
    {
        /// <summary>
        /// Gets or sets anchor for connection Id
        /// </summary>
        /// <param name="connectionId">Connection Id</param>
        /// <returns>Guid</returns>
        Guid this[Guid connectionId] { set; get; }
    }
}
