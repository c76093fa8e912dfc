using System;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server.Execution.ExecutionJobs
{
    /// <summary>
    /// Result of applying one mapping operation to the mapping storage.
    /// </summary>
    internal class MappingOperationResult : IMappingOperationResult
    {
        public IMappingOperation Operation { get; set; }

        public DateTime OperationTime { get; set; }

        public Guid ServiceId { get; set; }

        public string ServiceName { get; set; }

        public bool IsFailed
        {
            get { return !string.IsNullOrEmpty(ErrorMessage); }
        }

        public string ErrorMessage { get; set; }
    }
}
