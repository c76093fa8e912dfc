/*
 * Run-history row for one workflow step: it builds counter lines keyed by the step's source and
 * target connection ids and captioned by the step's sync type, and opens a search list when a
 * counter is clicked. Setting either connection name also sets the matching description held by
 * the base class. The step-run configuration needed for counter details is read from local sync
 * history on first use and kept.
 */
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI.RunHistory
{
    public class WorkflowStepRunItemEntry : RunHistoryItemEntry
    {
        /// <summary>
        /// Stays null, and is looked up again on the next click, while the history has no
        /// configuration for this run and step.
        /// </summary>
        private IWorkflowStepRunConfiguration runConfig;

        public WorkflowStep Step { get; set; }

        public long WorkflowRunId { get; set; }

        public long StepRunId { get; set; }

        private string _sourceConnectionName;
        public string SourceConnectionName
        {
            get { return _sourceConnectionName; }
            set
            {
                _sourceConnectionName = value;
                // For example, a value of "Main" gives "Source: Main"; only the description change
                // is notified, not SourceConnectionName itself.
                SourceCountersDescription = string.Format("Source: {0}", value);
            }
        }

        private string _targetConnectionName;
        public string TargetConnectionName
        {
            get { return _targetConnectionName; }
            set
            {
                _targetConnectionName = value;
                TargetCountersDescription = string.Format("Target: {0}", value);
            }
        }

        /// <summary>
        /// Relies on WorkflowRunId and StepRunId being set beforehand; when no configuration is
        /// found the click does nothing, otherwise a search list for this run, step and counter
        /// opens as a dialog.
        /// </summary>
        public override void ShowCounterDetails(CounterDescriptor counterDescriptor)
        {
            if (runConfig == null)
            {
                runConfig = LocalConfiguration.SyncHistory.GetWorkflowStepRunConfiguration(WorkflowRunId, StepRunId);
            }

            if (runConfig != null)
            {
                SearchList searchList = SearchListFactory.CreateSearchList(WorkflowRunId, StepRunId, runConfig, counterDescriptor);
                CommonDialog.ShowDialog(searchList);
            }
        }

        /// <summary>
        /// Step must be set first, because every descriptor uses Step's source or target connection
        /// id. Each line pairs a success counter with an optional warning or error counter for each
        /// side; the final line has target counters only, taken from the shared test-mode
        /// descriptors.
        /// </summary>
        protected override void AddTestModeCounterLines()
        {
            SyncHistoryCountersLine line = null;

            line = new SyncHistoryCountersLine("Processed objects:", this);
            line.SourceCounters.SuccessCounterDescriptor = new ObjectsCounterDescriptor(QcCounterType.ImportedObjects, Step.SourceConnectionId);
            line.SourceCounters.WarningCounterDescriptor = new ObjectsCounterDescriptor(QcCounterType.ImportObjectsArrangedFromDuplicates, Step.SourceConnectionId);
            line.TargetCounters.SuccessCounterDescriptor = new ObjectsCounterDescriptor(QcCounterType.ImportedObjects, Step.TargetConnectionId);
            line.TargetCounters.WarningCounterDescriptor = new ObjectsCounterDescriptor(QcCounterType.ImportObjectsArrangedFromDuplicates, Step.TargetConnectionId);
            CounterLines.Add(line);

            line = new SyncHistoryCountersLine("Objects not meeting scope conditions:", this);
            line.SourceCounters.SuccessCounterDescriptor = new ObjectsCounterDescriptor(QcCounterType.FilteredObjects, Step.SourceConnectionId);
            line.TargetCounters.SuccessCounterDescriptor = new ObjectsCounterDescriptor(QcCounterType.FilteredObjects, Step.TargetConnectionId);
            CounterLines.Add(line);

            line = new SyncHistoryCountersLine("Mapped objects:", this);
            line.SourceCounters.SuccessCounterDescriptor = new ObjectsCounterDescriptor(QcCounterType.AlreadyMappedObjects, Step.SourceConnectionId);
            line.TargetCounters.SuccessCounterDescriptor = new ObjectsCounterDescriptor(QcCounterType.AlreadyMappedObjects, Step.TargetConnectionId);
            CounterLines.Add(line);

            line = new SyncHistoryCountersLine("Objects to map:", this);
            line.SourceCounters.SuccessCounterDescriptor = new ObjectsCounterDescriptor(QcCounterType.ObjectsToMap, Step.SourceConnectionId);
            line.SourceCounters.ErrorCounterDescriptor = new ObjectsCounterDescriptor(QcCounterType.AmbiguityObjects, Step.SourceConnectionId);
            line.TargetCounters.SuccessCounterDescriptor = new ObjectsCounterDescriptor(QcCounterType.ObjectsToMap, Step.TargetConnectionId);
            line.TargetCounters.ErrorCounterDescriptor = new ObjectsCounterDescriptor(QcCounterType.AmbiguityObjects, Step.TargetConnectionId);
            CounterLines.Add(line);

            line = new SyncHistoryCountersLine("Not mapped objects:", this);
            line.SourceCounters.SuccessCounterDescriptor = new ObjectsCounterDescriptor(QcCounterType.NotMappedObjects, Step.SourceConnectionId);
            line.TargetCounters.SuccessCounterDescriptor = new ObjectsCounterDescriptor(QcCounterType.NotMappedObjects, Step.TargetConnectionId);
            CounterLines.Add(line);

            string operationTypeCounterName = null;
            // The final line's caption is chosen by the step's sync type.
            switch (Step.StepSyncSettings.Type)
            {
                case SyncSettingsType.Provision: operationTypeCounterName = "Objects to be provisioned:"; break;
                case SyncSettingsType.Update: operationTypeCounterName = "Objects to be updated:"; break;
                case SyncSettingsType.Deprovision: operationTypeCounterName = "Objects to be deprovisioned:"; break;
            }

            line = new SyncHistoryCountersLine(operationTypeCounterName, this);
            line.TargetCounters.SuccessCounterDescriptor = WellKnownCounterDescriptors.TestModeOperationsCounterDescriptor;
            line.TargetCounters.ErrorCounterDescriptor = WellKnownCounterDescriptors.OperationCreationErrorsCounterDescriptor;
            CounterLines.Add(line);
        }

        /// <summary>
        /// Called at most once per entry by the base class, after the test-mode lines exist, so
        /// these lines are appended after them. The final line again takes its caption from the
        /// sync type but counts succeeded and failed operations instead of planned ones.
        /// </summary>
        protected override void AddApplyModeCounterLines()
        {
            SyncHistoryCountersLine line = null;

            // Add specific for apply mode lines
            line = new SyncHistoryCountersLine("Objects mapped in this run:", this);
            line.SourceCounters.SuccessCounterDescriptor = new ObjectsCounterDescriptor(QcCounterType.MappedObjects, Step.SourceConnectionId);
            line.TargetCounters.SuccessCounterDescriptor = new ObjectsCounterDescriptor(QcCounterType.MappedObjects, Step.TargetConnectionId);
            CounterLines.Add(line);

            string operationTypeCounterName = null;
            switch (Step.StepSyncSettings.Type)
            {
                case SyncSettingsType.Provision: operationTypeCounterName = "Objects provisioned in this run:"; break;
                case SyncSettingsType.Update: operationTypeCounterName = "Objects updated in this run:"; break;
                case SyncSettingsType.Deprovision: operationTypeCounterName = "Objects deprovisioned in this run:"; break;
            }

            line = new SyncHistoryCountersLine(operationTypeCounterName, this);
            line.TargetCounters.SuccessCounterDescriptor = WellKnownCounterDescriptors.SuccessOperationsCounterDescriptor;
            line.TargetCounters.ErrorCounterDescriptor = WellKnownCounterDescriptors.FailedOperationsCounterDescriptor;
            CounterLines.Add(line);
        }
    }
}
