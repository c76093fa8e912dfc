/*
 * View model for one run-history row that owns a list of counter lines and fills it in two stages
 * through subclass hooks: test-mode lines on the first call to SetCounterValues, apply-mode lines
 * on the first call whose mode is not test mode. Each call then passes the given counters to every
 * line. Property setters raise change notifications by property name for bindings.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.UI.RunHistory
{
    public abstract class RunHistoryItemEntry : Notifier
    {
        private string _header;

        private string _sourceCountersDescription;

        private string _targetCountersDescription;

        private ICommand _showCounterDetailsCommand;

        // Test mode counters were added to CounterLines list when list is empty
        // Apply mode counters should be added when operation mode is 'Apply' and _applyModeCountersWasAdded flag is false
        private bool _applyModeCountersWasAdded = false;

        /// <summary>
        /// Never replaced, so bindings keep this instance; SetCounterValues treats an empty list as
        /// the sign that test-mode lines are still missing.
        /// </summary>
        private ObservableCollection<SyncHistoryCountersLine> _counterLines = new ObservableCollection<SyncHistoryCountersLine>();


        public abstract void ShowCounterDetails(CounterDescriptor counterDescriptor);
        protected abstract void AddTestModeCounterLines();
        protected abstract void AddApplyModeCounterLines();


        public ObservableCollection<SyncHistoryCountersLine> CounterLines
        {
            get { return _counterLines; }
        }

        public string Header
        {
            get { return _header; }
            set
            {
                _header = value;
                Notify("Header");
            }
        }

        public string SourceCountersDescription
        {
            get { return _sourceCountersDescription; }
            protected set
            {
                _sourceCountersDescription = value;
                Notify("SourceCountersDescription");
            }
        }

        public string TargetCountersDescription
        {
            get { return _targetCountersDescription; }
            protected set
            {
                _targetCountersDescription = value;
                Notify("TargetCountersDescription");
            }
        }

        public ICommand ShowCounterDetailsCommand
        {
            // Created on first read and cached, so bindings get one command that passes its
            // parameter to the subclass's ShowCounterDetails.
            get { return _showCounterDetailsCommand ?? (_showCounterDetailsCommand = new DelegateCommand<CounterDescriptor>(ShowCounterDetails)); }
        }


        protected RunHistoryItemEntry()
        {
        }


        /// <summary>
        /// Test-mode lines are always added before apply-mode lines. Example: a test-mode call adds
        /// only test lines, a later apply call appends apply lines once, and later calls only
        /// refresh values; a first call in apply mode adds both sets at once.
        /// </summary>
        public void SetCounterValues(QcCounterCollection sourceCounters, ExecutionMode mode)
        {
            // Add test mode counters if not already added
            if (CounterLines.Count == 0)
            {
                AddTestModeCounterLines();
            }

            // Add apply mode counters only if run was in apply mode and they were never added
            if (mode != ExecutionMode.TestMode && !_applyModeCountersWasAdded)
            {
                AddApplyModeCounterLines();
                _applyModeCountersWasAdded = true;
            }

            foreach (SyncHistoryCountersLine line in _counterLines)
            {
                line.SetCounterValues(sourceCounters);
            }
        }


        /// <summary>
        /// Returns null until Header is set.
        /// </summary>
        public override string ToString()
        {
            return _header;
        }
    }
}
