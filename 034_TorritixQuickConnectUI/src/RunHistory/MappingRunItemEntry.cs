/*
 * Builds the counter lines for one mapping or unmapping run in the run history and opens a details
 * list when a counter is picked. Each line pairs a source side, tagged with LeftConnectionId, and
 * a target side, tagged with RightConnectionId, and sets success, warning or error counter
 * descriptors for each. Test mode and apply mode add different lines, and IsUnmappingRun leaves
 * out the lines about mapping. ShowCounterDetails loads the run configuration by RunId on first
 * use and keeps it for later calls.
 */
using System;

using Torritix.QuickConnect.ServiceModel.Internal;
using CommonDialog = Torritix.QuickConnect.UnifiedConnectorModel.UI.CommonDialog;

namespace Torritix.QuickConnect.UI.RunHistory
{
    public class MappingRunItemEntry : RunHistoryItemEntry
    {
        /// <summary>
        /// RunId selects both the stored run configuration and the data behind the counter-details
        /// search list.
        /// </summary>
        public long RunId { get; set; }
        /// <summary>
        /// Passed unchanged to SearchListFactory when counter details are opened.
        /// </summary>
        public bool EditMode { get; set; }
        /// <summary>
        /// Every source-side counter descriptor built below carries this id, and every target-side
        /// descriptor carries RightConnectionId.
        /// </summary>
        public Guid LeftConnectionId { get; set; }
        public Guid RightConnectionId { get; set; }
        /// <summary>
        /// When true, the lines about mapping are left out in both test and apply mode.
        /// </summary>
        public bool IsUnmappingRun { get; set; }
        
        public string LeftConnectionName
        {
            get
            {
                return _leftConnectionName;
            }
            set
            {
                _leftConnectionName = value;
                // The source counters header follows the left connection name, so setting the name
                // is enough to relabel that side.
                SourceCountersDescription = value;
            }
        }
        public string RightConnectionName
        {
            get
            {
                return _rightConnectionName;
            }
            set
            {
                _rightConnectionName = value;
                TargetCountersDescription = value;
            }
        }

        /// <summary>
        /// Cached configuration for RunId. It stays null until a lookup in ShowCounterDetails
        /// returns one.
        /// </summary>
        private IMappingRunConfiguration runConfig;
        private string _leftConnectionName;
        private string _rightConnectionName;

        public override void ShowCounterDetails(CounterDescriptor counterDescriptor)
        {
            // Loads lazily. If the lookup returns null, the field stays null and the next call
            // tries again.
            if (runConfig == null)
            {
                runConfig = LocalConfiguration.SyncHistory.GetMappingRunConfiguration(RunId);
            }

            // With no configuration for this run, the method returns without opening a dialog.
            if (runConfig != null)
            {
                SearchList counterDetailsSearchList = SearchListFactory.CreateSearchList(RunId, runConfig, counterDescriptor, EditMode);
                CommonDialog.ShowDialog(counterDetailsSearchList, null);
            }
        }

        protected override void AddTestModeCounterLines()
        {
            // One variable is reused for every line. Each instance is added to CounterLines before
            // the next is created, so lines appear in the order built here.
            SyncHistoryCountersLine str_line = null;

            // Success counts imported objects, and warnings count objects taken from duplicates,
            // on each side.
            str_line = new SyncHistoryCountersLine("Processed objects:", this);
            str_line.SourceCounters.SuccessCounterDescriptor = new ObjectsCounterDescriptor(QcCounterType.ImportedObjects, LeftConnectionId);
            str_line.SourceCounters.WarningCounterDescriptor = new ObjectsCounterDescriptor(QcCounterType.ImportObjectsArrangedFromDuplicates, LeftConnectionId);
            str_line.TargetCounters.SuccessCounterDescriptor = new ObjectsCounterDescriptor(QcCounterType.ImportedObjects, RightConnectionId);
            str_line.TargetCounters.WarningCounterDescriptor = new ObjectsCounterDescriptor(QcCounterType.ImportObjectsArrangedFromDuplicates, RightConnectionId);
            CounterLines.Add(str_line);

            str_line = new SyncHistoryCountersLine("Objects not meeting scope conditions:", this);
            str_line.SourceCounters.SuccessCounterDescriptor = new ObjectsCounterDescriptor(QcCounterType.FilteredObjects, LeftConnectionId);
            str_line.TargetCounters.SuccessCounterDescriptor = new ObjectsCounterDescriptor(QcCounterType.FilteredObjects, RightConnectionId);
            CounterLines.Add(str_line);

            // For an unmapping run, test mode adds 3 lines (processed, scope, to unmap). Otherwise
            // it adds 6, with the mapping lines around "Objects to unmap".
            if (!IsUnmappingRun)
            {
                str_line = new SyncHistoryCountersLine("Mapped objects:", this);
                str_line.SourceCounters.SuccessCounterDescriptor = new ObjectsCounterDescriptor(QcCounterType.AlreadyMappedObjects, LeftConnectionId);
                str_line.TargetCounters.SuccessCounterDescriptor = new ObjectsCounterDescriptor(QcCounterType.AlreadyMappedObjects, RightConnectionId);
                CounterLines.Add(str_line);

                str_line = new SyncHistoryCountersLine("Objects to map:", this);
                str_line.SourceCounters.SuccessCounterDescriptor = new ObjectsCounterDescriptor(QcCounterType.ObjectsToMap, LeftConnectionId);
                // The error slot on this line counts ambiguous objects, separately from the
                // objects to map.
                str_line.SourceCounters.ErrorCounterDescriptor = new ObjectsCounterDescriptor(QcCounterType.AmbiguityObjects, LeftConnectionId);
                str_line.TargetCounters.SuccessCounterDescriptor = new ObjectsCounterDescriptor(QcCounterType.ObjectsToMap, RightConnectionId);
                str_line.TargetCounters.ErrorCounterDescriptor = new ObjectsCounterDescriptor(QcCounterType.AmbiguityObjects, RightConnectionId);
                CounterLines.Add(str_line);
            }

            // Added for both run kinds, so an unmapping run still reports objects to unmap.
            str_line = new SyncHistoryCountersLine("Objects to unmap:", this);
            str_line.SourceCounters.SuccessCounterDescriptor = new ObjectsCounterDescriptor(QcCounterType.ObjectsToUnmap, LeftConnectionId);
            str_line.TargetCounters.SuccessCounterDescriptor = new ObjectsCounterDescriptor(QcCounterType.ObjectsToUnmap, RightConnectionId);
            CounterLines.Add(str_line);

            if (!IsUnmappingRun)
            {
                str_line = new SyncHistoryCountersLine("Not mapped objects:", this);
                str_line.SourceCounters.SuccessCounterDescriptor = new ObjectsCounterDescriptor(QcCounterType.NotMappedObjects, LeftConnectionId);
                str_line.TargetCounters.SuccessCounterDescriptor = new ObjectsCounterDescriptor(QcCounterType.NotMappedObjects, RightConnectionId);
                CounterLines.Add(str_line);
            }
       

        }

        /// <summary>
        /// Apply mode adds 2 lines for a mapping run (mapped, unmapped) and 1 line for an unmapping
        /// run (unmapped only).
        /// </summary>
        protected override void AddApplyModeCounterLines()
        {
            SyncHistoryCountersLine str_line = null;

            if (!IsUnmappingRun)
            {
                str_line = new SyncHistoryCountersLine("Objects mapped in this run:", this);
                str_line.SourceCounters.SuccessCounterDescriptor = new ObjectsCounterDescriptor(QcCounterType.MappedObjects, LeftConnectionId);
                str_line.TargetCounters.SuccessCounterDescriptor = new ObjectsCounterDescriptor(QcCounterType.MappedObjects, RightConnectionId);
                CounterLines.Add(str_line);
            }

            str_line = new SyncHistoryCountersLine("Objects unmapped in this run:", this);
            str_line.SourceCounters.SuccessCounterDescriptor = new ObjectsCounterDescriptor(QcCounterType.UnmappedObjects, LeftConnectionId);
            str_line.TargetCounters.SuccessCounterDescriptor = new ObjectsCounterDescriptor(QcCounterType.UnmappedObjects, RightConnectionId);
            CounterLines.Add(str_line);
        }
    }
}
