/*
 * Records an imported-objects statistic. If no stop was requested when Execute starts, it reads
 * the object count of the connector sub space for the storage's object type and adds that count to
 * the same sub space with AddImportedObjectsStat.
 */
using Torritix.QuickConnect.ConnectorSpace;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.Server.Execution.ExecutionBase;

using NLog;

namespace Torritix.QuickConnect.Server.Execution.ExecutionJobs
{
    class SaveImportedObjectsStatsJob : ExecutionBaseImpl
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        
        private readonly IImportExecutionStorage sourceStorage;
        private readonly IConnectorSubSpace connectorSubSpace;

        public SaveImportedObjectsStatsJob(IImportExecutionStorage sourceStorage, IConnectorSpace connectorSpace)
        {
            this.sourceStorage = sourceStorage;
            this.connectorSubSpace = connectorSpace.GetSubSpace(sourceStorage.ObjectType);
        }

        public override void Execute()
        {
            if (!this.shouldStop)
            {
                var objectsCount = this.connectorSubSpace.GetObjectsCount();
                this.connectorSubSpace.AddImportedObjectsStat(objectsCount);
            }
        }
    }
}
