using System;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Server.OperationAppliers
{
    /// <summary>
    /// Result of applying one operation: when and by which service it was applied, the objects
    /// it produced, and the error message when it failed.
    /// </summary>
    internal class OperationResult : IOperationResult
    {
        public IOperation Operation { get; set; }

        public DateTime OperationTime { get; set; }

        public Guid ServiceId { get; set; }

        public string ServiceName { get; set; }

        public bool IsFailed
        {
            get { return !string.IsNullOrEmpty(ErrorMessage); }
        }

        public string ErrorMessage { get; set; }

        public SystemEntry ResultObject { get; set; }

        public SystemEntry BackSyncResultObject { get; set; }
    }
}
