/*
 * Backs the workflows tab: it wraps every configured workflow in a WorkflowItem, shows the list
 * through its default ListCollectionView with a persisted custom sort and a name filter, and
 * offers commands to add, edit, rename, delete, schedule and set mail notification. Add and delete
 * persist through LocalConfiguration, change the in-memory list, then call DoFilterAndSort, which
 * refreshes the view and re-announces CurrentItemsIsEmpty. Status callbacks are routed to the
 * matching item by workflow id. The constructor fills the items before InitializeSortAndFilter,
 * because the view wraps whichever list instance exists at that moment.
 */
using System.Windows.Input;
using Torritix.QuickConnect.UI.BasicControls.ViewModels;
using Torritix.QuickConnect.UI.Enums;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using Torritix.QuickConnect.UI.UICommon.CommonControls;
using System.Collections.Generic;
using System.Linq;
using System;
using Torritix.QuickConnect.UI.BasicControls;
using System.Windows.Controls;
using System.Windows.Data;
using System.Collections;

namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab.ViewModels
{
    public class WorkflowsTabViewModel : ViewModelBase
    {
        /// <summary>
        /// Sort rule for the view; _currentSort is switched at run time by ItemsSort, which then
        /// refreshes. Name sorts ascending ignoring case, while LastRun and StepsCount sort newest
        /// or largest first.
        /// </summary>
        public class WorkflowItemsComparer : IComparer
        {
            public WorkflowsSort _currentSort;

            public WorkflowItemsComparer(WorkflowsSort initialSort)
            {
                _currentSort = initialSort;
            }

            #region IComparer Members

            public int Compare(object x, object y)
            {
                WorkflowItem i1 = x as WorkflowItem;
                WorkflowItem i2 = y as WorkflowItem;
                
                switch (_currentSort)
                {
                    case WorkflowsSort.Name:
                        return String.Compare(i1.Workflow.Name, i2.Workflow.Name, StringComparison.OrdinalIgnoreCase);
                    case WorkflowsSort.LastRun:
                        // Items with no last run date go after those with one; two such items
                        // compare equal.
                        if (i1.LastRunDate == null)
                        {
                            return i2.LastRunDate == null ? 0 : 1;
                        }
                        if (i2.LastRunDate == null)
                            return -1;
                        // Subtracting x from y gives descending order: if x ran later, y.Ticks
                        // minus x.Ticks is negative and Sign returns -1, so x comes first; Sign
                        // also keeps a large tick difference from overflowing int.
                        return Math.Sign(i2.LastRunDate.Value.Ticks - i1.LastRunDate.Value.Ticks);
                    case WorkflowsSort.StepsCount:
                        // Reversed operands sort descending: 5 steps against 2 returns -3, placing
                        // the 5-step workflow first.
                        return i2.Workflow.Steps.Count - i1.Workflow.Steps.Count;
                    default:
                        return 0;
                }
            }

            #endregion
        }


        #region Members

        /// <summary>
        /// InitialFillItems replaces this list, and InitializeSortAndFilter binds the view to that
        /// replacement; assigning the property again later gets no sort or filter attached.
        /// </summary>
        IList<WorkflowItem> _currentWorkflowItems = new List<WorkflowItem>();
        public IList<WorkflowItem> CurrentWorkflowItems
        {
            get { return _currentWorkflowItems; }
            set 
            { 
                _currentWorkflowItems = value;
                Notify("CurrentWorkflowItems");
            }
        }

        /// <summary>
        /// Counts all items, including those hidden by the filter; the list raises no change events
        /// for it, so DoFilterAndSort notifies it after each change.
        /// </summary>
        public bool CurrentItemsIsEmpty
        {
            get { return _currentWorkflowItems.Count == 0; }
        }

        /// <summary>
        /// Both stay null when the default view is not a ListCollectionView.
        /// </summary>
        WorkflowItemsComparer _workflowsComparer;
        ListCollectionView _view;

        TextFilterControlViewModel _textFilterData = null;
        public TextFilterControlViewModel TextFilterData
        {
            get { return _textFilterData; }
            set
            {
                _textFilterData = value;
                Notify("TextFilterData");
            }
        }

        /// <summary>
        /// The view holds this same comparer instance, so changing its field and refreshing
        /// re-sorts without assigning CustomSort again; the choice is also saved to user settings.
        /// </summary>
        public WorkflowsSort ItemsSort
        {
            get { return _workflowsComparer._currentSort; }
            set
            {
                UserSettingsManager.SetSetting_WorkflowsSort(value);
                _workflowsComparer._currentSort = value;
                DoFilterAndSort();
            }
        }
        #endregion

        static NLog.Logger _log = NLog.LogManager.GetCurrentClassLogger();

        public WorkflowsTabViewModel()
        {
            InitialFillItems();

            LocalConfiguration.Callback.OnWorkflowStatusChanged += Callback_OnWorkflowStatusChanged;

            InitializeSortAndFilter();
            DoFilterAndSort();
        }

        private void DoFilterAndSort()
        {
            // With no ListCollectionView nothing is refreshed and only a debug message is written.
            if (_view != null)
            {
                _view.Refresh();
            }
            else
            {
                _log.Debug("View is null! Default view is {0}", CollectionViewSource.GetDefaultView(CurrentWorkflowItems) == null ? "null" : CollectionViewSource.GetDefaultView(CurrentWorkflowItems).GetHashCode().ToString());
            }
            Notify("CurrentItemsIsEmpty");
        }

        private void InitializeSortAndFilter()
        {
            // GetDefaultView returns one shared view per source, so every binding to
            // CurrentWorkflowItems sees this sort and filter; the as-cast gives null for other
            // view types.
            _view = CollectionViewSource.GetDefaultView(CurrentWorkflowItems) as ListCollectionView;

            if (_view != null)
            {
                var ss = UserSettingsManager.GetSetting_WorkflowsSort();

                _workflowsComparer = new WorkflowItemsComparer(ss);
                _view.CustomSort = _workflowsComparer;

                // TextFilterData is created only in this branch, and FilterItem and RenameWorkflow
                // read its FilterText.
                TextFilterData = new TextFilterControlViewModel();
                TextFilterData.FilterEvent += FilterItems;

                // The predicate runs per item on each Refresh; new filter text arrives via
                // FilterEvent, FilterItems and DoFilterAndSort.
                _view.Filter += FilterItem;

                _log.Debug("Filter added; view address is {0}", _view.GetHashCode());
            }
            else
            {
                _log.Debug("View is null! items.count={0}", CurrentWorkflowItems.Count);
            }

        }

        /// <summary>
        /// Saves the workflow to the configuration, wraps it and refreshes so it appears at its
        /// sorted, filtered position.
        /// </summary>
        public void AddWorkflow(Workflow workflow)
        {
            LocalConfiguration.Workflows.SetItemData(workflow, true);

            CurrentWorkflowItems.Add(new WorkflowItem(workflow));
            DoFilterAndSort();
        }



        private bool FilterItem(object itemObj)
        {
            bool ret = false;
            WorkflowItem item = itemObj as WorkflowItem;
            if (item != null)
            {
                // Keeps names containing the filter text, ignoring case; empty text keeps every
                // item. Example: filter "sync" matches "Nightly Sync". Objects that are not
                // WorkflowItem are hidden.
                return String.IsNullOrEmpty(_textFilterData.FilterText) || item.Workflow.Name.IndexOf(_textFilterData.FilterText, StringComparison.OrdinalIgnoreCase) >= 0;
            }
            return ret;
        }


        private void InitialFillItems()
        {
            // Select is lazy; copying into a new List creates one WorkflowItem per configured
            // workflow right here.
            IEnumerable<WorkflowItem> wis = LocalConfiguration.Workflows.Select((w) => new WorkflowItem(w));
            CurrentWorkflowItems = new List<WorkflowItem>(wis);
        }

        private void FilterItems(string newFilterText)
        {
            DoFilterAndSort();
        }

        private void Callback_OnWorkflowStatusChanged(object sender, WorkflowStatusEventArgs args)
        {
            // An id with no matching item in the list is ignored.
            var item = CurrentWorkflowItems.Where((i) => i.Workflow.Id.Equals(args.WorkflowId)).FirstOrDefault();

            if (item != null)
            {
                item.OnWorkflowStatusChanged(args);
            }
        }

        /// <summary>
        /// Asks for a name and adds a workflow only when the dialog returns true; a null or false
        /// result adds nothing.
        /// </summary>
        private void AddWorkflow()
        {
            InputStringPage inputPage = new InputStringPage
            {
                ValueDescription = "Synchronization workflow name:",
                PageTitle = "Add synchronization workflow",
                ShowDescription = false
            };

            var res = CommonDialog.ShowDialog(inputPage);
            if (res != null && res.Value)
            {
                Workflow w = new Workflow { Name = inputPage.Value };

                AddWorkflow(w);
            }
        }

        private void EditWorkflow(WorkflowItem workflowItem)
        {
            WorkflowPageViewModel vm = workflowItem.PageViewModel;

            WorkflowPage page = new WorkflowPage()
            {
                DataContext = vm
            };

            NavigationHost.GotoPage(page);
        }

        /// <summary>
        /// Deletes without confirmation, finding the item by Id rather than by reference.
        /// </summary>
        public void DeleteWorkflow(Workflow workflow)
        {
            var item = CurrentWorkflowItems.Where((i) => i.Workflow.Id.Equals(workflow.Id)).FirstOrDefault();
            DeleteWorkflowItem(item);
        }

        private void DeleteWorkflow(WorkflowItem workflowItem)
        {
            var ret = QCMessageBox.Show("Are you sure you want to delete this synchronization workflow and all the steps it includes?", "Delete this workflow?", InformationWindowType.QuestionWarning);
            if (ret != null && ret.Value)
            {
                DeleteWorkflowItem(workflowItem);
            }
        }

        private void DeleteWorkflowItem(WorkflowItem workflowItem)
        {
            // Removes from the configuration first, then from the list, then refreshes so the view
            // and CurrentItemsIsEmpty follow.
            LocalConfiguration.Workflows.DeleteItem(workflowItem.Workflow, true);

            CurrentWorkflowItems.Remove(workflowItem);

            DoFilterAndSort();
        }

        private void RenameWorkflow(WorkflowItem workflowItem)
        {
            InputStringPage inputPage = new InputStringPage
            {
                ValueDescription = "Synchronization workflow name:",
                Value = workflowItem.Workflow.Name,
                PageTitle = "Rename Synchronization Workflow",
                Description = "Enter the new name for the synchronization workflow."
            };

            var res = CommonDialog.ShowDialog(inputPage);
            if (res != null && res.Value)
            {
                // The existing Workflow object is renamed and saved; NotifyWorkflow updates its
                // bindings, and the refresh re-sorts and re-filters because the new name can
                // change both.
                workflowItem.Workflow.Name = inputPage.Value;

                LocalConfiguration.Workflows.SetItemData(workflowItem.Workflow, true);

                workflowItem.NotifyWorkflow();
                FilterItems(_textFilterData.FilterText);
            }
        }


        private ICommand _addWorkflowCommand;
        private ICommand _editWorkflowCommand;
        private ICommand _deleteWorkflowCommand;
        private ICommand _renameWorkflowCommand;
        private ICommand _scheduleCommand;
        private ICommand _mailNotificationCommand;

        public ICommand AddWorkflowCommand
        {
            get
            {
                if (_addWorkflowCommand == null)
                {
                    // Each command is built on first access and cached, so bindings get the same
                    // instance afterwards.
                    _addWorkflowCommand = new DelegateCommand<object>((o) => AddWorkflow());
                }
                return _addWorkflowCommand;
            }
        }

        public ICommand EditWorkflowCommand
        {
            get
            {
                if (_editWorkflowCommand == null)
                {
                    _editWorkflowCommand = new DelegateCommand<WorkflowItem>(EditWorkflow);
                }
                return _editWorkflowCommand;
            }
        }

        public ICommand DeleteWorkflowCommand
        {
            get
            {
                if (_deleteWorkflowCommand == null)
                {
                    _deleteWorkflowCommand = new DelegateCommand<WorkflowItem>((w => DeleteWorkflow(w)));
                }
                return _deleteWorkflowCommand;
            }
        }

        public ICommand RenameWorkflowCommand
        {
            get
            {
                if (_renameWorkflowCommand == null)
                {
                    _renameWorkflowCommand = new DelegateCommand<WorkflowItem>((w) => RenameWorkflow(w));
                }
                return _renameWorkflowCommand;
            }
        }

        public ICommand ScheduleCommand
        {
            get
            {
                if (_scheduleCommand == null)
                {
                    // Schedule and mail notification share CanSchedule: enabled only for a
                    // non-null item with at least one step.
                    _scheduleCommand = new DelegateCommand<WorkflowItem>((w) => Schedule(w), (WorkflowItem w) => CanSchedule(w));
                }
                return _scheduleCommand;
            }
        }

        public ICommand MailNotificationCommand
        {
            get
            {
                if (_mailNotificationCommand == null)
                {
                    _mailNotificationCommand = new DelegateCommand<WorkflowItem>((w) => MailNotification(w), (WorkflowItem w) => CanSchedule(w));
                }
                return _mailNotificationCommand;
            }
        }

        private bool CanSchedule(WorkflowItem workflowItem)
        {
            return (workflowItem != null) && (workflowItem.Workflow.Steps.Count > 0);
        }

        private void Schedule(WorkflowItem workflowItem)
        {
            LocalConfiguration.SchedulingManager.ShowWorkflowScheduleDialog(workflowItem.Workflow.Id);
        }

        private void MailNotification(WorkflowItem workflowItem)
        {
            EMailNotificationDialog diag = new EMailNotificationDialog();

            // The dialog edits a clone, so cancelling leaves the stored workflow untouched; on
            // confirmation the clone replaces the item's Workflow and is saved.
            Workflow wf = workflowItem.Workflow.Clone();
            EmailNotificationDialogViewModel viewModel = new EmailNotificationDialogViewModel(wf);

            var ret = CommonDialog.ShowDialog(diag, viewModel);
            if ((ret != null) && ret.Value)
            {
                workflowItem.Workflow = wf;
                LocalConfiguration.Workflows.SetItemData(workflowItem.Workflow, false);
            }
        }
    }
}
