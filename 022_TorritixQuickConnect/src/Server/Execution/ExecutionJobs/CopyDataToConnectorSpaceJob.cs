/*
 * Pushes the records held in one import storage into the connector space's sub-space for that
 * storage's object type. The sub-space is resolved once in the constructor, and Execute hands over
 * the whole storage in a single call unless the inherited shouldStop flag is set.
 */
namespace Torritix.QuickConnect.Server.Execution.ExecutionJobs
{
    using ConnectorSpace;

    using ExecutionStorage;

    using ExecutionBase;

    using NLog;

    internal class CopyDataToConnectorSpaceJob : ExecutionBaseImpl
    {
        private readonly IImportExecutionStorage sourceStorage;
        private readonly IConnectorSubSpace connectorSubSpace;

        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public CopyDataToConnectorSpaceJob(IImportExecutionStorage sourceStorage, IConnectorSpace connectorSpace)
        {
            this.sourceStorage = sourceStorage;
            this.connectorSubSpace = connectorSpace.GetSubSpace(sourceStorage.ObjectType);
        }

        public override void Execute()
        {
            if (!this.shouldStop)
            {
                this.connectorSubSpace.LoadDataFromImportStorage(this.sourceStorage);
            }
        }
    }
}
