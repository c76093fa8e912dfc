/*
 * Backs the sync-history tab with a fixed list of three history pages and two commands for
 * clearing history. Each command is created on first read and cached. ClearNow loads the
 * manual-clear settings, shows them in a dialog and saves them only when the dialog is confirmed.
 * ClearBySchedule leaves the whole job to the scheduling manager's dialog.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.BasicControls;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using NLog;

namespace Torritix.QuickConnect.UI.Tabs.SyncHistoryTab.ViewModels
{
    class SyncHistoryTabViewModel : ViewModelBase
    {
        static Logger _log = LogManager.GetCurrentClassLogger();
        #region Commands
        /// <summary>
        /// Filled once in the constructor; the setter is private, so views bind to that one
        /// instance and see later changes through the collection's change events.
        /// </summary>
        public ObservableCollection<ISyncHistoryItemViewModel> SyncHistoryItems { get; private set; }
        private ICommand _clearNowCommand;
        public ICommand ClearNowCommand
        {
            get
            {
                // Built on first read and then reused, so every binding gets the same command; the
                // command parameter is ignored.
                if (_clearNowCommand == null)
                    _clearNowCommand = new DelegateCommand<object>(o => ClearNow());
                return _clearNowCommand;
            }
        }

        private ICommand _clearByScheduleCommand;
        public ICommand ClearByScheduleCommand
        {
            get
            {
                if (_clearByScheduleCommand == null)
                    _clearByScheduleCommand = new DelegateCommand<object>(o => ClearBySchedule());
                return _clearByScheduleCommand;
            }
        }

        #endregion

        #region Public Method

        /// <summary>
        /// Settings are loaded fresh on each call and the same object is given to the dialog and
        /// then to the save call.
        /// </summary>
        private void ClearNow()
        {
            var clearNowPage = new ClearNowPage();
            var settings = LocalConfiguration.SyncHistory.GetManualClearSyncHistorySettings();
            var result = CommonDialog.ShowDialog(clearNowPage, settings);
            // ShowDialog returns a nullable bool, so both false and null (closed without
            // confirming) skip the save and leave stored settings as they were.
            if (result == true)
            {
                //Save options
                LocalConfiguration.SyncHistory.SaveManualClearSyncHistorySettings(settings, true);
            }
        }

        private void ClearBySchedule()
        {
            // No state is kept here; showing the schedule dialog and storing its result belong to
            // the scheduling manager.
            LocalConfiguration.SchedulingManager.ShowClearSyncHistoryScheduleDialog();
        }

        #endregion

        #region Constructors

        public SyncHistoryTabViewModel()
        {
            // The order here is the order the pages are listed in: workflow runs, mapping runs,
            // then query sync.
            SyncHistoryItems = new ObservableCollection<ISyncHistoryItemViewModel>
            {
                new WorkflowRunsHistoryPageItemViewModel(),
                new MappingRunsHistoryPageItemViewModel(),
                new QuerySyncHistoryPageItemViewModel()
            };
        }
        #endregion
    }
}
