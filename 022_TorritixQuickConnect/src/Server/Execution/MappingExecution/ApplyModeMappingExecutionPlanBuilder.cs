/*
 * Two builders lazily yield, in order, the steps that apply a mapping run or an unmapping run. The
 * mapping plan copies each connection's imported data into its connector space in one parallel
 * step. It then saves imported-object statistics for both connections in a second parallel step,
 * and finally applies unmapping before mapping. The unmapping plan applies unmapping and then
 * unmaps everything in the run's mapping sub-storage. Both read the execution storage, connection
 * ids and run configuration from the shared IMappingRunContext.
 */
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.Server.Execution.ExecutionBase;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.Server.Execution.ExecutionJobs;
using Torritix.QuickConnect.ExecutionStorage;

namespace Torritix.QuickConnect.Server.Execution.MappingExecution
{
    /// <summary>
    /// Apply part of a mapping run, used on its own or after the test-mode steps in full mode.
    /// </summary>
    internal class ApplyModeMappingExecutionPlanBuilder : IExecutionPlanBuilder
    {
        private readonly IMappingRunContext runContext;

        public ApplyModeMappingExecutionPlanBuilder(IMappingRunContext runContext)
        {
            this.runContext = runContext;
        }

        /// <summary>
        /// An iterator, so no storage is read and no job is created until the consumer asks for
        /// each step; steps come out in the order of the yield statements.
        /// </summary>
        public IEnumerable<IExecutionBase> BuildExecutionPlan()
        {
            var executionStorage = runContext.ExecutionStorage;

            // One copy job per connection, each pairing that connection's import storage with its
            // connector space.
            var con1Job = new CopyDataToConnectorSpaceJob(executionStorage.GetImportStorage(runContext.Connection1Id),
                                                          runContext.ConnectorSpace(runContext.Connection1Id));
            var con2Job = new CopyDataToConnectorSpaceJob(executionStorage.GetImportStorage(runContext.Connection2Id),
                                                          runContext.ConnectorSpace(runContext.Connection2Id));

            // Both copies form a single step, so the statistics step below is only handed out
            // after it.
            yield return new ParallelCopyDataToConnectorSpaceJob(con1Job, con2Job);

            // Statistics are saved per connection from the same import storage and connector space
            // pair that the copy step used.
            yield return new ParallelExecutor<SaveImportedObjectsStatsJob>(
                             new[]
                                 {
                                     new SaveImportedObjectsStatsJob(executionStorage.GetImportStorage(runContext.Connection1Id),
                                                                     runContext.ConnectorSpace(runContext.
                                                                                                   Connection1Id)),
                                     new SaveImportedObjectsStatsJob(executionStorage.GetImportStorage(runContext.Connection2Id),
                                                                     runContext.ConnectorSpace(runContext.
                                                                                                   Connection2Id))
                                 });

            var linkedObjectTypesPair = executionStorage.RunConfiguration.LinkedTypesPairConfiguration;

            // Unmapping is applied before mapping, and both jobs receive identical arguments;
            // swapping these two yields changes the order the two passes run in.
            yield return new ApplyUnmappingJob(runContext.ServiceId, runContext.ServiceName, executionStorage.RunConfiguration, executionStorage.MappingOperations, runContext.MappingSubStorage, linkedObjectTypesPair);

            yield return new ApplyMappingJob(runContext.ServiceId, runContext.ServiceName, executionStorage.RunConfiguration, executionStorage.MappingOperations, runContext.MappingSubStorage, linkedObjectTypesPair);
        }
    }

    /// <summary>
    /// Apply part of an unmapping run; unlike the mapping plan, it has no copy or statistics steps.
    /// </summary>
    internal class ApplyModeUnmappingExecutionPlanBuilder : IExecutionPlanBuilder
    {
        private readonly IMappingRunContext runContext;

        public ApplyModeUnmappingExecutionPlanBuilder(IMappingRunContext runContext)
        {
            this.runContext = runContext;
        }

        public IEnumerable<IExecutionBase> BuildExecutionPlan()
        {
            var executionStorage = runContext.ExecutionStorage;

            var linkedObjectTypesPair = executionStorage.RunConfiguration.LinkedTypesPairConfiguration;

            yield return new ApplyUnmappingJob(runContext.ServiceId, runContext.ServiceName, executionStorage.RunConfiguration, executionStorage.MappingOperations, runContext.MappingSubStorage, linkedObjectTypesPair);


            // Runs after the unmapping operations have been applied and works only on the mapping
            // sub-storage.
            yield return new UnmapAllJob(runContext.MappingSubStorage);
        }
    }
}
