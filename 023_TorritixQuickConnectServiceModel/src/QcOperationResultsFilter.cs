using System;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Set of filter conditions
    /// </summary>
    public class QcOperationResultsFilter
    {
        /// <summary>
        /// Gets or sets an object to filter operation results
        /// </summary>
        public QcOperationsFilter QcOperationsFilter { get; set; }

        /// <summary>
        /// Gets or sets the date of filter start
        /// </summary>
        public DateTime? TimeFrom { get; set; }

        /// <summary>
        /// Gets or sets the date of filter end
        /// </summary>
        public DateTime? TimeUpto { get; set; }

        /// <summary>
        /// Gets or sets the name of the service for filter
        /// </summary>
        public string ServiceName { get; set; }

        /// <summary>
        /// Gets or sets the source connection id for filter
        /// </summary>
        public Guid? SourceConnectionId { get; set; }

        /// <summary>
        /// Gets or sets the target connection id for filter
        /// </summary>
        public Guid? TargetConnectionId { get; set; }

        /// <summary>
        /// Gets or sets the source object type for filter
        /// </summary>
        public string SourceObjectType { get; set; }

        /// <summary>
        /// Gets or sets the target object type for filter
        /// </summary>
        public string TargetObjectType { get; set; }
    }
}
