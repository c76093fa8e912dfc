using System;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Set of filter conditions
    /// </summary>
    public class QcMappedObjectsPairFilter
    {
        /// <summary>
        /// Gets or sets connection to filter operations for
        /// </summary>
        public Guid ConnectionId { get; set; }

        /// <summary>
        /// Gets or sets filter for connection object
        /// </summary>
        public QcEntryFilter ObjectFilter { get; set; }
    }
}
