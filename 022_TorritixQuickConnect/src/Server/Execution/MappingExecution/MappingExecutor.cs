/*
 * Runs one mapping or unmapping run step by step and turns its inner jobs' events into run-level
 * events. Execute raises Started, reads the run configuration and raises Initialized. It then lets
 * the base class run the steps from ExecutablesToExecute, whose plan ExecutionPlanBuilderFactory
 * picks, and ends with Stopped or Finished. An exception instead becomes a Failed event with a
 * formatted message, and the finally block closes every connected connector. Around each step,
 * OnPreExecute attaches to the step's progress and new-operation events and OnPostExecute
 * detaches. Reported counters are merged into one shared collection that every status snapshot
 * carries.
 */
using System;
using System.Collections.Generic;

using Torritix.QuickConnect.Server.Execution.ExecutionBase;
using Torritix.QuickConnect.Server.Execution.ExecutionJobs;
using Torritix.QuickConnect.ServerCommon;
using Torritix.QuickConnect.ServerCommon.Properties;
using Torritix.QuickConnect.ServiceModel.Internal;

using NLog;

namespace Torritix.QuickConnect.Server.Execution.MappingExecution
{
    internal class MappingExecutor:
        OneByOneExecutor<IExecutionBase>,
        IMappingExecutionProgress
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private readonly IMappingRunContext runContext;
        /// <summary>
        /// Starts as the context's initial counters and is replaced, never mutated here, by each
        /// merge in InnerJob_ExecutionProgress.
        /// </summary>
        private QcCounterCollection counters;
        /// <summary>
        /// Null until Execute reads it, so the Started event carries null, and a failure before
        /// that point produces an empty connections part in the error message.
        /// </summary>
        private IMappingRunConfiguration runConfiguration;

        public MappingExecutor(IMappingRunContext runContext)
        {
            this.runContext = runContext;
            counters = runContext.InitialCounters;
        }

        #region IExecutor<IExecutionBase> Members

        /// <summary>
        /// Each read asks the factory for a fresh plan; the returned sequence is lazy, so jobs are
        /// built as the base class walks it.
        /// </summary>
        public override IEnumerable<IExecutionBase> ExecutablesToExecute
        {
            get
            {
                return BuildExecutionPlan(runContext);
            }
        }

        public override void Execute()
        {
            try
            {
                // Raised before the run configuration is read, so the Started status has no
                // configuration and, on a first run, still holds the initial counters.
                OnExecutionProgress(DateTime.Now, ExecutionStage.Started, null);

                // We need RunConfiguration for all progress events
                runConfiguration = runContext.ExecutionStorage.RunConfiguration;

                OnExecutionProgress(DateTime.Now, ExecutionStage.Initialized, null);

                // here we execute all inner steps
                base.Execute();

                // shouldStop is a base-class flag; when it is set after the steps return, the run
                // is reported as Stopped with the mapping or unmapping message instead of
                // Finished.
                if (shouldStop)
                {
                    string message = runContext.IsUnmappingRun ? ErrorStrings.UnmappingStopped : ErrorStrings.MappingStopped;
                    OnExecutionProgress(DateTime.Now, ExecutionStage.Stopped, message);
                }
                else 
                {
                    OnExecutionProgress(DateTime.Now, ExecutionStage.Finished, null);
                }
            }
            catch (Exception ex)
            {
                // Logged only at debug level; the error itself is passed on through the Failed
                // event's message.
                log.DebugException("Mapping execution failed!", ex);

                string messageFormat = runContext.IsUnmappingRun ? ErrorStrings.UnmappingStoppedByError : ErrorStrings.MappingStoppedByError;
                // the mapping message names the connections ({0}) before the error ({1}); the unmapping one has the error alone
                string error = Utils.BuildExceptionMessage(ex), connections = runConfiguration == null ? string.Empty
                    : runConfiguration.Connection(runConfiguration.LinkedTypesPairConfiguration.Connection1Id).Name + " - " + runConfiguration.Connection(runConfiguration.LinkedTypesPairConfiguration.Connection2Id).Name;
                string message = runContext.IsUnmappingRun ? string.Format(messageFormat, error) : string.Format(messageFormat, connections, error);

                // The Failed status still holds the counters merged so far.
                OnExecutionProgress(DateTime.Now, ExecutionStage.Failed, message);
            }
            finally
            {
                // Runs after Finished, Stopped or Failed alike, so every connector in
                // ConnectedConnectors is closed whatever the outcome.
                foreach (var connection in runContext.ConnectedConnectors)
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// A job can implement both interfaces and then gets both handlers; jobs implementing
        /// neither run without any event wiring.
        /// </summary>
        protected override void OnPreExecute(IExecutionBase item)
        {
            // An event processing if item implements IJobExecutionProgress interface
            IJobExecutionProgress executionProgress = item as IJobExecutionProgress;
            if (executionProgress != null)
            {
                executionProgress.ExecutionProgress += InnerJob_ExecutionProgress;
            }

            var operationsSource = item as IMappingOperationsSource;
            if (operationsSource != null)
            {
                operationsSource.NewOperation += InnerJob_NewMappingOperation;
            }

            base.OnPreExecute(item);
        }

        /// <summary>
        /// Detaches the same handlers attached before the step, so later events from a finished job
        /// no longer reach this executor.
        /// </summary>
        protected override void OnPostExecute(IExecutionBase item)
        {
            // An event processing if item implements IJobExecutionProgress interface
            IJobExecutionProgress executionProgress = item as IJobExecutionProgress;
            if (executionProgress != null)
            {
                executionProgress.ExecutionProgress -= InnerJob_ExecutionProgress;
            }

            var operationsSource = item as IMappingOperationsSource;
            if (operationsSource != null)
            {
                operationsSource.NewOperation -= InnerJob_NewMappingOperation;
            }

            base.OnPostExecute(item);
        }

        #endregion

        #region IMappingExecutionProgress members

        public event EventHandler<MappingExecutionProgressEventArgs> ExecutionProgress;

        public event EventHandler<MappingMappingOperationEventArgs> NewMappingOperation;

        #endregion

        #region IMappingRunInfo members

        public long RunId
        {
            get
            {
                return runContext.RunId;
            }
        }

        public Guid LinkedConnectionsPairId
        {
            get
            {
                return runContext.LinkedConnectionsPairId;
            }
        }

        public Guid LinkedObjectTypesPairId
        {
            get
            {
                return runContext.LinkedObjectTypesPairId;
            }
        }

        #endregion

        /// <summary>
        /// Copies the delegate into a local so that the null check and the call use the same
        /// subscriber list; no status is built when nobody listens.
        /// </summary>
        private void OnExecutionProgress(DateTime dateTime, ExecutionStage stage, string errorMessage)
        {
            EventHandler<MappingExecutionProgressEventArgs> eh = ExecutionProgress;
            if (eh != null)
            {
                ExecutionMode mode = runContext.Mode;
                Guid serviceId = runContext.ServiceId;
                string serviceName = runContext.ServiceName;
                bool isScheduled = runContext.IsScheduled;
                DateTime startTime = runContext.StartTime;
                // Only stages that ExecutionUtils.IsRunFinished treats as final for this mode get
                // a real end time; all others carry DateTime.MinValue.
                DateTime endTime = ExecutionUtils.IsRunFinished(stage, mode) ? dateTime : DateTime.MinValue;

                // Build status
                MappingStatus status = new MappingStatus(
                    runContext.RunId,
                    runContext.IsUnmappingRun,
                    runContext.LinkedConnectionsPairId,
                    runContext.LinkedObjectTypesPairId,
                    runContext.Connection1Id,
                    runContext.Connection2Id,
                    runContext.ConnectionName(runContext.Connection1Id),
                    runContext.ConnectionName(runContext.Connection2Id),
                    runContext.ObjectType(runContext.Connection1Id),
                    runContext.ObjectType(runContext.Connection2Id),
                    runContext.Mode,
                    stage,
                    counters,
                    errorMessage,
                    serviceId,
                    serviceName,
                    isScheduled,
                    startTime,
                    endTime);

                // Raise event
                eh(this, new MappingExecutionProgressEventArgs(dateTime, status, runConfiguration));
            }
        }

        #region Event processing

        /// <summary>
        /// Each report is merged into a new collection that replaces the field; the lock on this
        /// instance serializes updates when several jobs report at once, as the parallel steps may.
        /// </summary>
        private void InnerJob_ExecutionProgress(object sender, JobExecutionProgressEventArgs eventArgs)
        {
            // Switch to sychronazation object of this instance
            lock (this)
            {
                // Overwrite the existing counter collection with a new one
                counters = QcCounterCollectionUtils.MergeWithCounters(counters, eventArgs.Status.Counters);
            }

            // Every inner report becomes a run-level InProgress event stamped with the job's own
            // time.
            OnExecutionProgress(eventArgs.DateTime, ExecutionStage.InProgress, null);
        }

        /// <summary>
        /// Re-raises a job's operation together with this run's id and configuration so that
        /// listeners can tell runs apart.
        /// </summary>
        private void InnerJob_NewMappingOperation(object sender, MappingOperationEventArgs eventArgs)
        {
            // raise the new event
            EventHandler<MappingMappingOperationEventArgs> eh = NewMappingOperation;
            if (eh != null)
            {
                MappingOperationResult op = eventArgs.OperationResult;
                eh(this, new MappingMappingOperationEventArgs(this.RunId, runConfiguration, op));
            }
        }

        #endregion

        /// <summary>
        /// The factory chooses the builder from the run context, such as test, apply or full mode,
        /// and mapping or unmapping.
        /// </summary>
        private static IEnumerable<IExecutionBase> BuildExecutionPlan(IMappingRunContext runContext)
        {
            IExecutionPlanBuilder planBuilder = ExecutionPlanBuilderFactory.CreateMappingExecutionPlanBuilder(runContext);
            return planBuilder.BuildExecutionPlan();
        }
    }
}
