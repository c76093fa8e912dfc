/*
 * Backs the page that shows one workflow's synchronization steps and follows a live run of it.
 * Step edits (add, delete, move) change the underlying Workflow first and save it through
 * ApplyChangesInWorkflow. The visible WorkflowStepItems are updated only when that save succeeds;
 * if it fails, the Workflow change is undone. Runs are started, committed and stopped through
 * LocalConfiguration using CurrentRunId, and progress comes back through OnWorklowStatusChanged,
 * which maps stage and mode to Status and fills LogItems with per-step counters. Setting Status
 * calls StatusChanged, which clears the log when the run view closes and pushes a coarser run
 * state onto the shared WorkflowItem.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.DataContexts;
using RunNowDialog = Torritix.QuickConnect.UI.Tabs.MappingTab.RunNowDialog;
using Torritix.QuickConnect.UI.Enums;
using Torritix.QuickConnect.UI.RunHistory;
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.UI.UICommon.Wizard;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using NLog;

namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab.ViewModels
{
    public class WorkflowPageViewModel : ViewModelBase
    {
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Stays -1 until a run is started or a status event arrives; Apply and Abort pass whatever
        /// value it holds at that moment.
        /// </summary>
        public long CurrentRunId = -1;
        /// <summary>
        /// Time of the last accepted status event; it is used to drop older events and becomes
        /// LastRunDate when a run ends.
        /// </summary>
        private DateTime? _lastEventTime;
        private ObservableCollection<WorkflowStepItem> _workflowStepItems;
        /// <summary>
        /// Created once and never replaced, so bindings to LogItems stay valid; FillCounters adds
        /// to it and StatusChanged clears it.
        /// </summary>
        private ObservableCollection<WorkflowStepRunItemEntry> _logItems = new ObservableCollection<WorkflowStepRunItemEntry>();
        /// <summary>
        /// The Workflow property reads through this item, so every step edit acts on the
        /// WorkflowItem's own Workflow object.
        /// </summary>
        private readonly WorkflowItem _workflowItem;

        private bool _isRunning;
        private string _currentErrorMessage;
        private RunStatus _currentRunStatus;
        /// <summary>
        /// Starts at NotRunning, so the first status that differs goes through StatusChanged.
        /// </summary>
        private WorkflowRunStatus _status = WorkflowRunStatus.NotRunning;

        private ICommand _backCommand;
        private ICommand _runNowCommand;
        private ICommand _scheduleCommand;
        private ICommand _addStepCommand;
        private ICommand _editWorkflowStepCommand;
        private ICommand _deleteStepCommand;
        private ICommand _moveStepUpCommand;
        private ICommand _moveStepDownCommand;
        private ICommand _applyCommand;
        private ICommand _runCloseCommand;
        private ICommand _runAbortCommand;


        public ObservableCollection<WorkflowStepItem> WorkflowStepItems
        {
            get { return _workflowStepItems; }
            set { _workflowStepItems = value; Notify("WorkflowStepItems"); }
        }
        public ObservableCollection<WorkflowStepRunItemEntry> LogItems
        {
            get { return _logItems; }
        }

        public Workflow Workflow
        {
            get { return _workflowItem.Workflow; }
        }


        public bool IsRunning
        {
            get { return _isRunning; }
            set { _isRunning = value; Notify("IsRunning"); }
        }

        public string CurrentErrorMessage
        {
            get { return _currentErrorMessage; }
            set { _currentErrorMessage = value; Notify("CurrentErrorMessage"); }
        }

        public RunStatus CurrentRunStatus
        {
            get { return _currentRunStatus; }
            set { _currentRunStatus = value; Notify("CurrentRunStatus"); }
        }

        public WorkflowRunStatus Status
        {
            get { return _status; }
            // The setter notifies and calls StatusChanged even when the value is unchanged;
            // StatusChanged itself ignores equal old and new values.
            set
            {
                WorkflowRunStatus oldStatus = _status;
                _status = value;
                Notify("Status");
                StatusChanged(oldStatus, value);
            }
        }

        public ICommand BackCommand
        {
            // Each command is created on first read and cached in its backing field, so later
            // reads return the same instance.
            get { return _backCommand ?? (_backCommand = new DelegateCommand<object>(o => NavigationHost.GoBack())); }
        }

        public ICommand RunNowCommand
        {
            get
            {
                // Run and Schedule share CanRunNow, so both are disabled while the workflow has no
                // steps.
                return _runNowCommand ??
                       (_runNowCommand =
                        new DelegateCommand<object>(o => RunNow(Workflow), o => CanRunNow(Workflow)));
            }
        }

        public ICommand ScheduleCommand
        {
            get
            {
                return _scheduleCommand ??
                       (_scheduleCommand =
                        new DelegateCommand<object>(o => Schedule(Workflow), o => CanRunNow(Workflow)));
            }
        }

        public ICommand AddStepCommand
        {
            get { return _addStepCommand ?? (_addStepCommand = new DelegateCommand<object>(o => AddStep())); }
        }
        public ICommand EditWorkflowStepCommand
        {
            get
            {
                return _editWorkflowStepCommand ?? (_editWorkflowStepCommand =
                            new DelegateCommand<WorkflowStepItem>(EditWorkflowStep));
            }
        }
        public ICommand DeleteStepCommand
        {
            get
            {
                // The command parameter must be a WorkflowStep, while EditWorkflowStepCommand
                // expects a WorkflowStepItem.
                return _deleteStepCommand ?? (_deleteStepCommand = 
                    new DelegateCommand<WorkflowStep>(DeleteStepCommon));
            }
        }
        public ICommand MoveStepUpCommand
        {
            get
            {
                // moveDown false means one position up; CanMoveStep disables the command at the
                // first or last position.
                return _moveStepUpCommand ??
                       (_moveStepUpCommand =
                        new DelegateCommand<WorkflowStep>(s => MoveStep(s, false), o => CanMoveStep(o, false)));
            }
        }
        public ICommand MoveStepDownCommand
        {
            get
            {
                return _moveStepDownCommand ??
                       (_moveStepDownCommand =
                        new DelegateCommand<WorkflowStep>(s => MoveStep(s, true), o => CanMoveStep(o, true)));
            }
        }

        public ICommand ApplyCommand
        {
            get
            {
                return _applyCommand ?? (_applyCommand =
                            new DelegateCommand<object>(o => Apply()));
            }
        }

        public ICommand RunCloseCommand
        {
            get
            {
                return _runCloseCommand ?? (_runCloseCommand =
                            new DelegateCommand<object>(o => RunClose()));
            }
        }

        public ICommand RunAbortCommand
        {
            get
            {
                return _runAbortCommand ?? (_runAbortCommand =
                            new DelegateCommand<object>(o => Abort()));
            }
        }

        public WorkflowPageViewModel(WorkflowItem workflowItem)
        {
            _workflowItem = workflowItem;
            // The step list is built before IsRunning is set, and setting IsRunning raises its
            // change notification.
            FillWorkflowsStepItems();
            IsRunning = false;
        }

        /// <summary>
        /// Builds the items in Workflow.Steps order into a new collection and assigns it once, so
        /// only one change notification fires.
        /// </summary>
        private void FillWorkflowsStepItems()
        {
            var items = new ObservableCollection<WorkflowStepItem>();
            foreach (var step in Workflow.Steps)
            {
                items.Add(new WorkflowStepItem(step));
            }
            WorkflowStepItems = items;
        }

        public void NotifyWorkflow()
        {
            Notify("Workflow");
        }

        #region Functions

        /// <summary>
        /// The step is appended and saved first, then mirrored into the UI. If the save fails it is
        /// removed again by Id, so the Workflow keeps matching what was last saved.
        /// </summary>
        public void AddStep(WorkflowStep newStep)
        {
            Workflow.Steps.Add(newStep);
            if (ApplyChangesInWorkflow())
            {
                WorkflowStepItems.Add(new WorkflowStepItem(newStep));
                // Every item is notified again, because the values each item shows may depend on
                // the changed workflow.
                RefreshSteps();
            }
            else
                Workflow.Steps.Remove(newStep.Id);
        }

        public void DeleteStep(WorkflowStep step)
        {
            // OrderInWorkflow is captured before removal, so a failed save reinserts the step at
            // that position.
            int idx = step.OrderInWorkflow;
            Workflow.Steps.Remove(step.Id);
            if (ApplyChangesInWorkflow())
            {
                WorkflowStepItems.Remove(WorkflowStepItems.FirstOrDefault(i => i.WorkflowStep.Id == step.Id));
                RefreshSteps();
            }
            else
                Workflow.Steps.Insert(idx, step);
        }

        public void MoveStep(WorkflowStep step, bool moveDown)
        {
            // The position comes from an Id lookup followed by IndexOf. Example: with steps A, B,
            // C, moving B down gives from 1 and to 2, and the order becomes A, C, B.
            int from = Workflow.Steps.IndexOf(Workflow.Steps[step.Id]);
            int to = from + (moveDown ? 1 : -1);
            int stepOrder = step.OrderInWorkflow;

            Workflow.Steps.MoveStep(@from, to);
            if (ApplyChangesInWorkflow())
            {
                WorkflowStepItems.Move(from, to);
                // After the move, both indexes hold swapped items, so both are notified before the
                // view is refreshed.
                WorkflowStepItems[from].NotifyWorkflowStep();
                WorkflowStepItems[to].NotifyWorkflowStep();
               CollectionViewSource.GetDefaultView(WorkflowStepItems).Refresh();
            }
            else
                Workflow.Steps.MoveStep(to, from);
        }

        /// <summary>
        /// Returns false for null or unknown steps and at the edges. Example: with 3 steps, the
        /// last one (index 2) moving down gives a target of 3, which is not less than 3; the first
        /// one moving up gives -1.
        /// </summary>
        public bool CanMoveStep(WorkflowStep step, bool moveDown)
        {
            bool res = false;
            if (step != null && Workflow.Steps.Contains(step.Id))
            {
                int idx = Workflow.Steps.IndexOf(Workflow.Steps[step.Id]);
                int tgt = idx + (moveDown ? 1 : -1);
                res = moveDown ? tgt < Workflow.Steps.Count : tgt >= 0;
            }
            return res;
        }

        /// <summary>
        /// Any exception from saving is swallowed and turned into false; each caller uses that
        /// result to undo its change to the Workflow.
        /// </summary>
        private bool ApplyChangesInWorkflow()
        {
            try
            {
                LocalConfiguration.Workflows.SetItemData(Workflow, true);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private void AddStep()
        {
            using (var data = new WorkflowStepData())
            {
                var page = new AddWorkflowStepPage();
                var vm = new AddWorkflowStepPageViewModel(data, page);
                page.DataContext = vm;

                NavigationWizard.ShowWizardDialog(page, null, "Add synchronization step", isOk =>
                    {
                        if (isOk)
                        {
                            WorkflowStep newStep = null;
                            // There are two paths: copy an existing step under a new Id with "
                            // (copy)" appended, or take the newly built step. The new step is
                            // named from its sync type and its connections, so type X from A to B
                            // gives "X from A to B".
                            if (vm.UseExistingStep)
                            {
                                newStep = vm.ExistingSelectedStep.Step.CloneWithNewId();
                                newStep.Name += " (copy)";
                            }
                            else
                            {
                                newStep = data.Step;
                                newStep.Name = string.Format("{0} from {1} to {2}",
                                                             data.Step.StepSyncSettings.Type,
                                                             data.SourceConnectionData.Connection.Name,
                                                             data.TargetConnectionData.Connection.Name);
                            }
                            // Both paths go through the public AddStep, so the save and the
                            // rollback apply to them.
                            AddStep(newStep);
                        }
                    });
            }
        }

        private void EditWorkflowStep(WorkflowStepItem stepItem)
        {
            // The dialog edits a clone, so cancelling leaves the original step untouched; the
            // connections are looked up by the item's source and target connection ids.
            var data = new WorkflowStepData(stepItem.WorkflowStep.Clone(),
                                            LocalConfiguration.Connections[stepItem.SourceConnectionId],
                                            LocalConfiguration.Connections[stepItem.TargetConnectionId]);
            try
            {
                // A connection or schema failure only shows a message; the edit page still opens.
                LongOperation.Process(data.EnsureConnectedAndSchemasCached, new SplashControl());
            }
            catch (Exception e)
            {
                QCMessageBox.Show(e, "Cannot connect or get schema");
            }

            var editPage = new WorkflowStepEditPage(data);
            var page = new UpdateEditDialog(editPage, isOk =>
            {
                // On OK the edited clone replaces the item's step. The finally block disposes the
                // data and navigates back on both OK and cancel, even if the assignment throws.
                try
                {
                    if (isOk)
                        stepItem.WorkflowStep = data.Step;
                }
                finally
                {
                    data.Dispose();
                    NavigationHost.GoBack();
                }
            });
            NavigationHost.GotoPage(page);
        }

        private void DeleteStepCommon(WorkflowStep step)
        {
            bool? ok = QCMessageBox.Show("Are you sure you want to delete this synchronization step?", "Delete this step?",
                                               InformationWindowType.Question);
            // Only an explicit true confirms; false, or null from a dismissed dialog, keeps the
            // step.
            if (ok.GetValueOrDefault() && ok.HasValue)
            {
                DeleteStep(step);
            }
        }

        /// <summary>
        /// Re-notifies each item, then refreshes the default collection view so sorting and
        /// filtering are applied again.
        /// </summary>
        private void RefreshSteps()
        {
            foreach (WorkflowStepItem stepItem in WorkflowStepItems)
                stepItem.NotifyWorkflowStep();
            CollectionViewSource.GetDefaultView(WorkflowStepItems).Refresh();
        }

        #endregion

        #region Workflow Run
        /// <summary>
        /// Shows the step-selection dialog; any result other than Cancel leads on to starting a run
        /// with only the ticked steps.
        /// </summary>
        private void RunNow(Workflow workflow)
        {
            #region RunWorkflowDialogWindow

            var viewModel = new RunNowDialogViewModel(workflow);

            var page = new RunNowDialog { DataContext = viewModel, PageTitle = "Select workflow steps to run", ShowDescription = false };
            var ret = CommonDialog.GetShowDialogResult(page, viewModel);
            // This if guards the block in the RunWorkflow region below; the regions themselves do
            // not affect control flow.
            if (ret != CommonDialogResult.Cancel)

            #endregion

            #region RunWorkflow

            {
                try
                {
                    IList<Guid> selectedSteps =
                        viewModel.Steps.Where(s => s.IsSelectedForRun).Select(s => s.SourceStep.Id).ToList();

                    // Run and QuickRun start different kinds of run and store the returned id in
                    // CurrentRunId; any other non-Cancel result starts nothing.
                    if (ret == CommonDialogResult.Run)
                        CurrentRunId = LocalConfiguration.StartWorkflowRun(Workflow, selectedSteps, viewModel.ToSkipTestMode);
                    else if (ret == CommonDialogResult.QuickRun)
                        CurrentRunId = LocalConfiguration.StartWorkflowQuickRun(Workflow, selectedSteps, viewModel.ToSkipTestMode);
                }
                catch (CommunicationException)
                {
                    // Communication failures are rethrown to the caller; any other exception is
                    // only shown as a message.
                    throw;
                }
                catch (Exception ex)
                {
                    QCMessageBox.Show(ex.Message, "Run workflow failed");
                }
            }

            #endregion
        }

        private bool CanRunNow(Workflow workflow)
        {
            return workflow.Steps.Count > 0;
        }

        private void Schedule(Workflow workflow)
        {
            LocalConfiguration.SchedulingManager.ShowWorkflowScheduleDialog(workflow.Id);
        }

        /// <summary>
        /// An event for another workflow throws. An event older than the last accepted one is
        /// ignored, while an event with an equal time is still processed.
        /// </summary>
        public void OnWorklowStatusChanged(WorkflowStatusEventArgs e)
        {
            if (e.WorkflowId != Workflow.Id)
                throw new InvalidOperationException();

            if(_lastEventTime.HasValue && DateTime.Compare(_lastEventTime.Value, e.Time) > 0)
                return; // event is outdated -> ignore

            WorkflowStatus stat = e.Status;

            _lastEventTime = e.Time;

            CurrentRunId = stat.RunId;

            // newState starts as the current Status, so a mode not listed in a case leaves the
            // status unchanged.
            WorkflowRunStatus newState = Status;

            switch (stat.Stage)
            {
                // While starting or in progress, TestMode and Full map to Running and ApplyChanges
                // maps to Applying.
                case ExecutionStage.Initialized:
                case ExecutionStage.InProgress:
                    switch (stat.Mode)
                    {
                        case ExecutionMode.TestMode:
                        case ExecutionMode.Full:
                            newState = WorkflowRunStatus.Running;
                            break;
                        case ExecutionMode.ApplyChanges:
                            newState = WorkflowRunStatus.Applying;
                            break;
                    }
                    break;
                case ExecutionStage.Finished:
                    // The result is PartialSuccess if any step reports error counters, otherwise
                    // Success.
                    bool isWithErrors = stat.StepStatuses.Any(
                        stepStatus => stepStatus.Counters.HasErrorCounters());
                    CurrentRunStatus = isWithErrors ? RunStatus.PartialSuccess : RunStatus.Success;
                    switch (stat.Mode)
                    {
                        case ExecutionMode.TestMode:
                            // A finished test run waits in ReadyToApply for Apply to commit it; a
                            // finished apply or full run counts as Applied.
                            newState = WorkflowRunStatus.ReadyToApply;
                            break;
                        case ExecutionMode.ApplyChanges:
                        case ExecutionMode.Full:
                            newState = WorkflowRunStatus.Applied;
                            break;
                    }
                    break;
                // Failed and Stopped both keep the server's message and mark the run as Failed;
                // they differ only in the resulting Status.
                case ExecutionStage.Failed:
                    newState = WorkflowRunStatus.Error;
                    CurrentErrorMessage = stat.ErrorMessage;
                    CurrentRunStatus = RunStatus.Failed;
                    break;
                case ExecutionStage.Stopped:
                    newState = WorkflowRunStatus.Stopped;
                    CurrentErrorMessage = stat.ErrorMessage;
                    CurrentRunStatus = RunStatus.Failed;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Status is assigned only on a real change, but counters are refreshed on every
            // accepted event.
            if (newState != Status)
                Status = newState;
            foreach (var stepCounters in stat.StepStatuses)
                FillCounters(stepCounters, stat.Mode);
        }

        /// <summary>
        /// Finds the step by id in Workflow.Steps; each step gets one log entry on its first event,
        /// which is reused so later events update its counters in place.
        /// </summary>
        private void FillCounters(WorkflowStepStatus stat, ExecutionMode mode)
        {
            WorkflowStep step = Workflow.Steps[stat.StepId];
            var stepLog = GetRunLogItem(step.Id);
            if (stepLog == null)
            {
                stepLog = new WorkflowStepRunItemEntry
                              {
                                  Header = step.DisplayName,
                                  WorkflowRunId = CurrentRunId, StepRunId = stat.StepRunId,
                                  Step = step, SourceConnectionName = stat.SourceConnectionName,
                                  TargetConnectionName = stat.TargetConnectionName
                              };
                LogItems.Add(stepLog);
            }
            stepLog.SetCounterValues(stat.Counters, mode);
        }

        /// <summary>
        /// The log is cleared when the new status is NotRunning or the enum default, and IsRunning
        /// is true for every other status. The run status is then reduced to the three-value state
        /// kept on the WorkflowItem.
        /// </summary>
        private void StatusChanged(WorkflowRunStatus oldStatus, WorkflowRunStatus newStatus)
        {
            if (oldStatus != newStatus)
            {
                if (newStatus == WorkflowRunStatus.NotRunning || newStatus == default(WorkflowRunStatus))
                {
                    LogItems.Clear();
                }
                IsRunning = (newStatus != WorkflowRunStatus.NotRunning);
                //Update workflow run state for MainTab
                WorkflowState workflowRunState = WorkflowState.Idle;
                switch (newStatus)
                {
                    case WorkflowRunStatus.Running:
                    case WorkflowRunStatus.Applying:
                        workflowRunState = WorkflowState.Running;
                        break;
                    case WorkflowRunStatus.ReadyToApply:
                        workflowRunState = WorkflowState.ReadyToCommit;
                        break;
                    case WorkflowRunStatus.Applied:
                    case WorkflowRunStatus.Stopped:
                    case WorkflowRunStatus.Error:
                        // Final states record the time of the last accepted event as the
                        // workflow's last run date.
                        _workflowItem.LastRunDate = _lastEventTime;
                        workflowRunState = WorkflowState.Idle;
                        break;
                    case WorkflowRunStatus.NotRunning:
                        workflowRunState = WorkflowState.Idle;
                        break;
                    default:
                        break;
                }
                _workflowItem.WorkflowRunState = workflowRunState;
            }
        }

        /// <summary>
        /// Commits the run held in CurrentRunId, which is the step that follows a test run reaching
        /// ReadyToApply.
        /// </summary>
        private void Apply()
        {
            try
            {
                LocalConfiguration.CommitWorkflowRun(CurrentRunId);
            }
            catch (CommunicationException)
            {
                throw;
            }
            catch (Exception ex)
            {
                QCMessageBox.Show(ex.Message, "Apply Changes failed");
            }
        }

        //Closes "Run in progress" tab
        private void RunClose()
        {
            // Going to NotRunning makes StatusChanged clear the log, set IsRunning to false and
            // mark the workflow Idle.
            Status = WorkflowRunStatus.NotRunning;
        }

        private void Abort()
        {
            // Abort does not change Status itself; that changes only when a Stopped event comes
            // through OnWorklowStatusChanged.
            LocalConfiguration.StopWorkflowRun(CurrentRunId);
        }

        /// <summary>
        /// These are routed-command handlers: running on a schedule needs only a workflow, while
        /// starting a run profile also needs at least one step.
        /// </summary>
        public void CanExecuteRunOnSchedule(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (Workflow != null);
        }

        public void CanExecuteStartRunProfile(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Workflow != null && Workflow.Steps.Count > 0;
        }

        #endregion

        /// <summary>
        /// Matches log entries by step id and returns the first match, or null when the step has no
        /// entry yet.
        /// </summary>
        private WorkflowStepRunItemEntry GetRunLogItem(Guid stepId)
        {
            return LogItems.FirstOrDefault(item => item.Step.Id == stepId);
        }
    }
}
