/*
 * Backs the run counters page, which shows counter values for one finished run. One constructor
 * takes a workflow run, loads its step runs from the sync history behind a splash control, and
 * adds one entry per step. The other constructor takes a mapping run and adds a single entry. Each
 * entry gets its counters in full execution mode, and the back command returns to the previous
 * page.
 */
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.RunHistory;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Torritix.QuickConnect.UI.Tabs.SyncHistoryTab.ViewModels
{
    /// <summary>
    /// Class implements DataContext for RunCountersPage.
    /// </summary>
    internal class RunCountersPageViewModel : Notifier
    {
        /// <summary>
        /// The collection is created up front so the constructors can add entries straight away.
        /// </summary>
        private ObservableCollection<RunHistoryItemEntry> _runHistoryItems = new ObservableCollection<RunHistoryItemEntry>();
        private ICommand _backCommand;
        private ISyncHistoryRun _runHistory;

        /// <summary>
        /// Class constructor.
        /// </summary>
        public RunCountersPageViewModel(IWorkflowSyncHistoryRun run)
        {
            // The run is kept as the base ISyncHistoryRun, the one type both constructors can
            // store.
            this.RunHistory = run;

            IList<IWorkflowStepSyncHistoryRun> runItems = null;

            // The lambda fills runItems, and the loop below runs only after the operation returns.
            LongOperation.Process(() =>
            {
                runItems = LocalConfiguration.SyncHistory.GetWorkflowStepRuns(run.RunId);
            }, new SplashControl());

            foreach(var item in runItems)
            {
                var se = new WorkflowStepRunItemEntry
                {
                    Header = item.RunName,

                    WorkflowRunId = item.WorkflowRunId,
                    StepRunId = item.StepRunId,
                    Step = item.StepConfig,
                    SourceConnectionName = item.SourceConnectionName,
                    TargetConnectionName = item.TargetConnectionName
                };

                se.SetCounterValues(item.Counters, ExecutionMode.Full);

                this.RunHistoryItems.Add(se);
            }
        }

        public RunCountersPageViewModel(IMappingSyncHistoryRun run)
        {
            this.RunHistory = run;

            var item = new MappingRunItemEntry
            {
                Header = run.RunName,
                RunId = run.RunId,
                IsUnmappingRun = run.IsUnmappingRun,
                LeftConnectionId = run.Connection1Id,
                LeftConnectionName = run.ConnectionName(run.Connection1Id),
                RightConnectionId = run.Connection2Id,
                RightConnectionName = run.ConnectionName(run.Connection2Id)
            };

            item.SetCounterValues(run.Counters, ExecutionMode.Full);
            this.RunHistoryItems.Add(item);
        }

        /// <summary>
        /// Gets back command.
        /// </summary>
        public ICommand BackCommand
        {
            get
            {
                if (_backCommand == null)
                {
                    _backCommand = new DelegateCommand<object>(o => NavigationHost.GoBack());
                }
                return _backCommand;
            }
        }

        /// <summary>
        /// Gets RunHistoryItems.
        /// </summary>
        public ObservableCollection<RunHistoryItemEntry> RunHistoryItems
        {
            get { return _runHistoryItems; }
            set
            {
                _runHistoryItems = value;
                Notify("RunHistoryItems");
            }
        }

        /// <summary>
        /// Gets RunHistory.
        /// </summary>
        public ISyncHistoryRun RunHistory
        {
            get { return _runHistory; }
            set
            {
                _runHistory = value;
                Notify("RunHistory");
            }
        }
    }
}
