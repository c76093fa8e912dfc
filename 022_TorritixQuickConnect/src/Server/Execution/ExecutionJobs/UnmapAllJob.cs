using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.MappingStorage;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Server.Execution.ExecutionJobs
{
    /// <summary>
    /// Holds the mapping storage for the unmap-all work; the class shows no Execute override of its
    /// own.
    /// </summary>
    internal class UnmapAllJob : Execution.ExecutionBase.ExecutionBaseImpl
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        private readonly IMappingSubStorage mappingSubStorage;

        public UnmapAllJob(IMappingSubStorage mappingSubStorage)
        {
            this.mappingSubStorage = mappingSubStorage;
        }
    }
}
