/*
 * Two immutable event payloads carry run results out of MappingExecutor. The progress payload
 * holds an event time, a MappingStatus snapshot and the run configuration. The operation payload
 * holds a run id, the run configuration and a single mapping operation result.
 */
using System;
using Torritix.QuickConnect.Server.Execution.ExecutionBase;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.Server.Execution.ExecutionJobs;
using Torritix.QuickConnect.Server.Calculators;
using Torritix.QuickConnect.QcProjects;
using Torritix.QuickConnect.ExecutionStorage;

namespace Torritix.QuickConnect.Server.Execution.MappingExecution
{
    internal class MappingExecutionProgressEventArgs : EventArgs
    {
        private readonly DateTime time;
        private readonly MappingStatus status;
        /// <summary>
        /// Can be null. MappingExecutor raises its Started event before it reads the run
        /// configuration, so that event carries whatever the field held then, null on a first run.
        /// </summary>
        private readonly IMappingRunConfiguration runConfig;

        public MappingExecutionProgressEventArgs(DateTime time, MappingStatus status, IMappingRunConfiguration runConfig)
        {
            this.time = time;
            this.status = status;
            this.runConfig = runConfig;
        }

        /// <summary>
        /// The moment of the event: DateTime.Now for run-level stages, or the inner job's own
        /// report time for InProgress events.
        /// </summary>
        public DateTime Time
        {
            get { return time; }
        }

        public MappingStatus Status
        {
            get { return status; }
        }

        public IMappingRunConfiguration RunConfiguration
        {
            get { return runConfig; }
        }
    }

    /// <summary>
    /// Raised once per mapping operation that an inner job reports, tagged with the run it belongs
    /// to.
    /// </summary>
    internal class MappingMappingOperationEventArgs : EventArgs
    {
        private readonly Int64 runId;
        private readonly IMappingRunConfiguration runConfig;
        private readonly IMappingOperationResult currentOperationResult;

        public MappingMappingOperationEventArgs(Int64 runId, IMappingRunConfiguration runConfig, IMappingOperationResult currentOperationResult)
        {
            this.runId = runId;
            this.runConfig = runConfig;
            this.currentOperationResult = currentOperationResult;
        }

        public Int64 RunId
        {
            get { return runId; }
        }

        public IMappingRunConfiguration RunConfiguration
        {
            get { return runConfig; }
        }

        /// <summary>
        /// The result object taken unchanged from the inner job's MappingOperationEventArgs.
        /// </summary>
        public IMappingOperationResult CurrentOperationResult
        {
            get { return currentOperationResult; }
        }
    }
}
