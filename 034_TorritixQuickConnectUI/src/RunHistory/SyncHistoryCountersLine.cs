using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;

namespace Torritix.QuickConnect.UI.RunHistory
{
    /// <summary>
    /// One row of a run's counters: a caption and, for each side, the values of its success,
    /// warning and error counters.
    /// </summary>
    public class SyncHistoryCountersLine : Notifier
    {
        private readonly string _caption;
        private readonly RunHistoryItemEntry _owner;
        private readonly SideCounters _sourceCounters = new SideCounters();
        private readonly SideCounters _targetCounters = new SideCounters();

        public SyncHistoryCountersLine(string caption, RunHistoryItemEntry owner)
        {
            _caption = caption;
            _owner = owner;
        }

        public string Caption
        {
            get { return _caption; }
        }

        public RunHistoryItemEntry Owner
        {
            get { return _owner; }
        }

        public SideCounters SourceCounters
        {
            get { return _sourceCounters; }
        }

        public SideCounters TargetCounters
        {
            get { return _targetCounters; }
        }

        /// <summary>
        /// Reads each side's values from the run's counters; a descriptor the collection does not
        /// hold leaves its value empty.
        /// </summary>
        public void SetCounterValues(QcCounterCollection counters)
        {
            _sourceCounters.SetValues(counters);
            _targetCounters.SetValues(counters);
        }

        /// <summary>
        /// The counters of one side of a line.
        /// </summary>
        public class SideCounters : Notifier
        {
            private int? _successValue;
            private int? _warningValue;
            private int? _errorValue;

            public CounterDescriptor SuccessCounterDescriptor { get; set; }
            public CounterDescriptor WarningCounterDescriptor { get; set; }
            public CounterDescriptor ErrorCounterDescriptor { get; set; }

            public int? SuccessValue
            {
                get { return _successValue; }
                private set { _successValue = value; Notify("SuccessValue"); }
            }

            public int? WarningValue
            {
                get { return _warningValue; }
                private set { _warningValue = value; Notify("WarningValue"); }
            }

            public int? ErrorValue
            {
                get { return _errorValue; }
                private set { _errorValue = value; Notify("ErrorValue"); }
            }

            internal void SetValues(QcCounterCollection counters)
            {
                SuccessValue = GetValue(counters, SuccessCounterDescriptor);
                WarningValue = GetValue(counters, WarningCounterDescriptor);
                ErrorValue = GetValue(counters, ErrorCounterDescriptor);
            }

            private static int? GetValue(QcCounterCollection counters, CounterDescriptor descriptor)
            {
                IQcCounter counter;
                if (counters == null || descriptor == null || !counters.TryGetValue(descriptor, out counter))
                {
                    return null;
                }

                return counter.Value;
            }
        }
    }
}
