using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.MappingStorage;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Server.Execution.ExecutionJobs
{
    /// <summary>
    /// Clears all the mappings held in one mapping sub-storage.
    /// </summary>
    internal class UnmapAllJob : Execution.ExecutionBase.ExecutionBaseImpl
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        private readonly IMappingSubStorage mappingSubStorage;

        public UnmapAllJob(IMappingSubStorage mappingSubStorage)
        {
            this.mappingSubStorage = mappingSubStorage;
        }

        /// <summary>
        /// Removes every mapping of the type pair from the mapping storage.
        /// </summary>
        public override void Execute()
        {
            IF_NOT_SHOULD_STOP(this.mappingSubStorage.UnmapAll);
        }
    }
}
