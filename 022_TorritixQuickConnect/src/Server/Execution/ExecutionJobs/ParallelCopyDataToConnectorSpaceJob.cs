/*
 * Copies data for two jobs at the same time through the parallel executor. The first job runs on
 * its own thread and the second on the calling thread, and Execute returns after both have ended.
 */
#region using ...


using ConfigManagers = Torritix.QuickConnect.ConfigurationManagers.ConfigManagers;
using static Torritix.QuickConnect.ConfigurationManagers.ConfigManagers;
using Torritix.QuickConnect.Server.Execution.ExecutionBase;
using Torritix.QuickConnect.ServiceModel.Internal;

using NLog;

using Managers = Torritix.QuickConnect.Server.Managers;
#endregion

namespace Torritix.QuickConnect.Server.Execution.ExecutionJobs
{
    class ParallelCopyDataToConnectorSpaceJob: ParallelExecutor<CopyDataToConnectorSpaceJob>
    {
        public ParallelCopyDataToConnectorSpaceJob(CopyDataToConnectorSpaceJob firstJob, CopyDataToConnectorSpaceJob secondJob)
            : base(new[] {firstJob, secondJob})
        {
        }
    }
}
