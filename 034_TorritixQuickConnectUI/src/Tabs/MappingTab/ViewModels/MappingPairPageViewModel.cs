using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using System.Windows.Data;
using System.Windows.Input;
using Torritix.QuickConnect.Common.Configuration2;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.DataContexts;
using Torritix.QuickConnect.UI.Enums;
using Torritix.QuickConnect.UI.RunHistory;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using NLog;

namespace Torritix.QuickConnect.UI.Tabs.MappingTab.ViewModels
{
   public class MappingPairPageViewModel : ViewModelBase
   {
      #region Private Fields
      private static Logger _log = LogManager.GetCurrentClassLogger();

      /// <summary>
      /// Timestamp of the last accepted event of either kind, used to reject older events that
      /// arrive late.
      /// </summary>
      private DateTime? _lastEventTime;

      // holds the linked object types pair for this instance
      private ExtendedMappingPair _mappingPair;

      private Dictionary<Guid, ConnectionData> _connectionDatas = new Dictionary<Guid, ConnectionData>();
      private bool _isRunning;
      private bool _isUnmapping;
      private string _currentErrorMessage;

      private RunStatus _currentRunStatus;
      private MappingRunStatus _status;
      private DateTime? _lastRunDate;

      // holds the logitem listviewitem which is created only if the first event is processed.
      // Should be cleared when mapping will be finished or aborted.
      private MappingRunItemEntry _logItem;

      // holds the status info about mapping runs.
      private ObservableCollection<MappingRunItemEntry> _logItems = new ObservableCollection<MappingRunItemEntry>();

      // holds the id of the most recent mapping run
      public Int64 CurrentRunId = -1;

      private ICommand _mapNowCommand;
      private ICommand _unmapCommand;
      private ICommand _scheduleCommand;
      private ICommand _backCommand;
      private ICommand _addMappingConditionCommand;
      private ICommand _editMappingConditionCommand;
      private ICommand _deleteMappingConditionCommand;
      private ICommand _moveDownMappingConditionCommand;
      private ICommand _moveUpMappingConditionCommand;
      private ICommand _setLeftScopesCommand;
      private ICommand _setRightScopesCommand;
      private ICommand _applyCommand;
      private ICommand _runCloseCommand;
      private ICommand _runAbortCommand;
      private bool? _isQuickMapping = null;

      #endregion

      #region Constructor

      /// <summary>
      /// Initializes a new instance of the <see cref="MappingPairPageViewModel"/> class from the specified object types pair
      /// </summary>
      /// <param name="pair">The object types pair that witches settings belongs to this instace</param>
      public MappingPairPageViewModel(ExtendedMappingPair pair)
      {
         _mappingPair = pair;
         // Goes through the property so bindings are notified of the initial hidden state.
         IsRunning = false;
      }
      #endregion

      #region Public Properties
      /// <summary>
      /// Returns the Mapping Pair
      /// </summary>
      public ExtendedMappingPair MappingPair
      {
         get
         {
            return _mappingPair;
         }
      }

      /// <summary>
      /// Returns true if the run indicator should be displayed/animated on ui, otherwise false
      /// </summary>
      public bool IsRunning
      {
         get { return _isRunning; }
         set { _isRunning = value; Notify("IsRunning"); }
      }

      /// <summary>
      /// Returns true if the mapping direction is the reverse of the normal (sync arrow) checkbox indicator
      /// </summary>
      public bool IsUnmapping
      {
         get { return _isUnmapping; }
         set { _isUnmapping = value; Notify("IsUnmapping"); }
      }
      /// <summary>
      /// Returns the most recent error message
      /// </summary>
      public string CurrentErrorMessage
      {
         get { return _currentErrorMessage; }
         set { _currentErrorMessage = value; Notify("CurrentErrorMessage"); }
      }

      /// <summary>
      /// Returns the most recent run status
      /// </summary>
      public RunStatus CurrentRunStatus
      {
         get { return _currentRunStatus; }
         set { _currentRunStatus = value; Notify("CurrentRunStatus"); }
      }

      /// <summary>
      /// Returns the latest mapping status.
      /// </summary>
      public MappingRunStatus Status
      {
         get { return _status; }
         set
         {
            MappingRunStatus old = _status;
            _status = value;
            Notify("Status");
            // StatusChanged runs after the field is assigned and Notify is raised, so handlers see
            // the new value. Setting the same value again does nothing there.
            StatusChanged(old, value);
         }
      }

      /// <summary>
      /// Time of the last event is the LastRunDate property value
      /// </summary>
      public DateTime? LastRunDate
      {
         get { return _lastRunDate; }
         set { _lastRunDate = value; Notify("LastRunDate"); }
      }

      /// <summary>
      /// Holds an expandable item that shows the current logrun 
      /// Created only when the first log event is processed.
      /// </summary>
      public MappingRunItemEntry LogItem
      {
         get { return _logItem; }
         set { _logItem = value; Notify("LogItem"); }
      }

      /// <summary>
      /// Holds the log items of test mode and easy mapping runs.
      /// </summary>
      public ObservableCollection<MappingRunItemEntry> LogItems
      {
         get { return _logItems; }
         set { _logItems = value; Notify("LogItems"); }
      }

      /// <summary>
      /// This parameter identifies which mapping run instance will be started
      /// </summary>
      public bool? IsQuickMapping
      {
         get { return _isQuickMapping; }
         set { _isQuickMapping = value; }
      }

      #endregion

      #region Commands

      /// <summary>
      /// Returns the map now command
      /// </summary>
      public ICommand MapNowCommand
      {
         get
         {
            if (_mapNowCommand == null)
            {
               _mapNowCommand = new DelegateCommand<object>(o => MapNow(), o => CanDoMappingOperations());
            }
            return _mapNowCommand;
         }
      }
      
      /// <summary>
      /// Returns the unmap command
      /// </summary>
      public ICommand UnmapCommand
      {
         get
         {
            if (_unmapCommand == null)
            {
               _unmapCommand = new DelegateCommand<object>(o => Unmap(), o => CanDoMappingOperations());
            }
            return _unmapCommand;
         }
      }
      
      /// <summary>
      /// Returns the schedule command
      /// </summary>
      public ICommand ScheduleCommand
      {
         get
         {
            if (_scheduleCommand == null)
            {
               _scheduleCommand = new DelegateCommand<object>(o => Schedule(), o => CanDoMappingOperations());
            }
            return _scheduleCommand;
         }
      }

      /// <summary>
      /// Returns the back command
      /// </summary>
      public ICommand BackCommand
      {
         get
         {
            if (_backCommand == null)
            {
               _backCommand = new DelegateCommand<object>(o => Back());
            }
            return _backCommand;
         }
      }

      /// <summary>
      /// Returns the add mapping condition command
      /// </summary>
      public ICommand AddMappingConditionCommand
      {
         get
         {
            if (_addMappingConditionCommand == null)
            {
               _addMappingConditionCommand = new DelegateCommand<object>(o => AddMappingCondition());
            }
            return _addMappingConditionCommand;
         }
      }

      /// <summary>
      /// Returns the edit mapping condition command
      /// </summary>
      public ICommand EditMappingConditionCommand
      {
         get
         {
            if (_editMappingConditionCommand == null)
            {
               _editMappingConditionCommand = new DelegateCommand<OrientedMappingCondition>(EditMappingCondition);
            }
            return _editMappingConditionCommand;
         }
      }

      /// <summary>
      /// Returns the delete mapping condition command
      /// </summary>
      public ICommand DeleteMappingConditionCommand
      {
         get
         {
            if (_deleteMappingConditionCommand == null)
            {
               _deleteMappingConditionCommand = new DelegateCommand<OrientedMappingCondition>(DeleteMappingCondition);
            }
            return _deleteMappingConditionCommand;
         }
      }

      /// <summary>
      /// Returns the move down mapping condition command
      /// </summary>
      public ICommand MoveDownMappingConditionCommand
      {
         get
         {
            if (_moveDownMappingConditionCommand == null)
            {
               _moveDownMappingConditionCommand = new DelegateCommand<OrientedMappingCondition>(o => MoveMappingCondition(o, true), o => CanMoveMappingCondition(o, true));
            }
            return _moveDownMappingConditionCommand;
         }
      }

      /// <summary>
      /// Returns the move up mapping condition command
      /// </summary>
      public ICommand MoveUpMappingConditionCommand
      {
         get
         {
            if (_moveUpMappingConditionCommand == null)
            {
               _moveUpMappingConditionCommand = new DelegateCommand<OrientedMappingCondition>(o => MoveMappingCondition(o, false), o => CanMoveMappingCondition(o, false));
            }
            return _moveUpMappingConditionCommand;
         }
      }

      /// <summary>
      /// Returns the set left containers and filter command
      /// </summary>
      public ICommand SetLeftScopesCommand
      {
         get
         {
            if (_setLeftScopesCommand == null)
            {
               _setLeftScopesCommand = new DelegateCommand<OrientedMappingRule>(SetLeftScopes);
            }
            return _setLeftScopesCommand;
         }
      }

      /// <summary>
      /// Returns the set right containers and filter command
      /// </summary>
      public ICommand SetRightScopesCommand
      {
         get
         {
            if (_setRightScopesCommand == null)
            {
               _setRightScopesCommand = new DelegateCommand<OrientedMappingRule>(SetRightScopes);
            }
            return _setRightScopesCommand;
         }
      }

      /// <summary>
      /// gets apply command needed by the ui in order to confirm the test mode results
      /// </summary>
      public ICommand ApplyCommand
      {
         get
         {
            return _applyCommand ?? (_applyCommand = new DelegateCommand<object>(o => Apply()));
         }
      }

      /// <summary>
      /// Gets the RunClose Command
      /// </summary>
      public ICommand RunCloseCommand
      {
         get
         {
            return _runCloseCommand ?? (_runCloseCommand = new DelegateCommand<object>(o => RunClose()));
         }
      }

      /// <summary>
      /// Gets the RunAbort Command. This can be fired only if the mapping is in progress.
      /// </summary>
      public ICommand RunAbortCommand
      {
         get { return _runAbortCommand ?? (_runAbortCommand = new DelegateCommand<object>(o => Abort())); }
      }

      #endregion

      #region Command Handlers
      /// <summary>
      /// This method shows the add mapping rule dialog
      /// </summary>
      private void AddMappingCondition()
      {
         AddEditMappingCondition(null);
      }

      /// <summary>
      /// This method shows the edit mapping rule dialog
      /// </summary>
      /// <param name="condition"> </param>
      private void EditMappingCondition(OrientedMappingCondition condition)
      {
         AddEditMappingCondition(condition);
      }

      /// <summary>
      /// This method shows the add/edit mapping rule dialog
      /// </summary>
      /// <param name="condition">If null, it will be an add scenario, otherwise it's an edit.</param>
      private void AddEditMappingCondition(OrientedMappingCondition condition)
      {
         // Get some common data that is used by both rules.
         // Use the common data context because we don't need the full functionality of the pair data context.
         Connection leftConnection = LocalConfiguration.Connections[_mappingPair.ObjectTypesPair.LeftConnectionId];
         Connection rightConnection = LocalConfiguration.Connections[_mappingPair.ObjectTypesPair.RightConnectionId];
         string leftObjectType = _mappingPair.ObjectTypesPair.LeftObjectType;
         string rightObjectType = _mappingPair.ObjectTypesPair.RightObjectType;

         using (var pairData = new MappingPairData(leftObjectType, rightObjectType, leftConnection, rightConnection))
         {
            // Both connections are connected and their schemas cached under a splash screen before
            // the dialog opens, because the dialog reads schema data from pairData. pairData is
            // disposed when the dialog closes.
            LongOperation.Process(pairData.EnsureConnectedAndSchemasCached, new SplashControl());

            // Setup the view model for the page.
            var vm = condition == null
               ? new MappingRuleConditionDialogViewModel(pairData, _mappingPair.ObjectTypesPair.MappingRules.Count > 0)
               : new MappingRuleConditionDialogViewModel(pairData, condition.LeftValueRule.Clone(), condition.RightValueRule.Clone(), IsOrApplied(condition));

            // Show the dialog
            var dlg = new MappingRuleConditionDialog();
            bool? result = CommonDialog.ShowDialog(dlg, vm);
            if (result == true)
            {
               AddCondition(vm, condition);
               ApplyChanges();
            }
         }
      }

      /// <summary>
      /// Adds a <see cref="OrientedMappingCondition"/>. The added condition is either a new mapping condition,
      /// or an edit to an existing <see cref="OrientedMappingCondition"/>.
      /// </summary>
      /// <param name="vm">The view model for adding content from the <see cref="MappingRuleConditionDialogViewModel"/>.</param>
      /// <param name="condition">
      /// In the case of a new <see cref="OrientedMappingCondition"/> this will be null, otherwise condition is an existing
      /// <see cref="OrientedMappingCondition"/>.
      /// </param>
      public void AddCondition(MappingRuleConditionDialogViewModel vm, OrientedMappingCondition condition)
      {
         OrientedMappingRule rule;
         if (condition == null)
         {
            condition = _mappingPair.ObjectTypesPair.CreateNewMappingCondition();
            condition.LeftValueRule = vm.SourceRule;
            condition.RightValueRule = vm.TargetRule;

            // If we are editing an existing rule, add the new condition to the OrientedMappingCondition that
            // the selected condition belongs to. If we created a new OrientedMappingCondition, add that individually
            // to the ObjectTypesPair mapping rules collection.
            if (vm.CanUseOR == false || vm.ApplyOR)
            {
               rule = _mappingPair.ObjectTypesPair.CreateNewMappingRule();
               rule.Add(condition);
               _mappingPair.ObjectTypesPair.MappingRules.Add(rule);
            }
            else
            {
               var lastMapRulesIndex = _mappingPair.ObjectTypesPair.MappingRules.Count - 1;
               _mappingPair.ObjectTypesPair.MappingRules[lastMapRulesIndex].Add(condition);
            }
         }
         else
         {
            // An edit replaces both sides of the existing condition in place. Its rule grouping is
            // not changed, whatever OR choice the dialog returned.
            condition.LeftValueRule = vm.SourceRule;
            condition.RightValueRule = vm.TargetRule;
         }
      }

      /// <summary>
      /// Determines if the condition was applied using an OR condition grouping
      /// </summary>
      /// <param name="condition">the condition to analyze</param>
      /// <returns>true if the condition is applied to an OR rule</returns>
      public bool IsOrApplied(OrientedMappingCondition condition)
      {
         for (var i = 0; i < _mappingPair.ObjectTypesPair.MappingRules.Count; i++)
         {
            var r = _mappingPair.ObjectTypesPair.MappingRules[i];

            var index = r.IndexOf(condition);
            if (index >= 0)
            {
               // A condition counts as OR-applied only when it is the first condition of any rule
               // after the first one, which means it opened its own rule group. A condition found
               // nowhere returns false.
               return i > 0 && index == 0;
            }
         }

         return false;
      }

      /// <summary>
      /// This method deletes the selected mapping rule
      /// </summary>
      /// <param name="condition">the condition to remove</param>
      public void DeleteMappingCondition(OrientedMappingCondition condition)
      {
         // The condition must belong to one of the rules. When it does not, GetContainerForChild
         // returns null.
         OrientedMappingRule container = GetContainerForChild(condition);
         container.Remove(condition);
         // A rule left without conditions is removed, so no empty rule is saved.
         if (container.Count == 0)
         {
            MappingPair.ObjectTypesPair.MappingRules.Remove(container);
         }

         ApplyChanges();
      }

      /// <summary>
      /// This method shows the set scopes (container and filter) dialog to the user for the left side connection
      /// </summary>
      /// <param name="rule">the rule to set scopes for</param>
      public void SetLeftScopes(OrientedMappingRule rule)
      {
         // The configuration is saved only when SetMappingScopes returns true.
         bool result = SetMappingScopes(rule.LeftConnectionId, rule.LeftObjectType, rule);

         if (result)
         {
            ApplyChanges();
         }
      }

      /// <summary>
      /// This method shows the set scopes (container and filter) dialog to the user for the right side connection
      /// </summary>
      /// <param name="rule">the rule to set scopes for</param>
      public void SetRightScopes(OrientedMappingRule rule)
      {
         if (SetMappingScopes(rule.RightConnectionId, rule.RightObjectType, rule))
         {
            ApplyChanges();
         }
      }

      /// <summary>
      /// This method update the selected rule.
      /// </summary>
      /// <param name="connectionId">connection id</param>
      /// <param name="objectType">object type</param>
      /// <param name="rule">the rule to update</param>
      /// <returns>True if the use clicked Ok, false otherwise</returns>
      private bool SetMappingScopes(Guid connectionId, string objectType, OrientedMappingRule rule)
      {
         // Show the dialog
         var dlg = new SetMappingScopesDialog();

         // setup the view model for the dialog
         var vm = new SetMappingScopesDialogViewModel();
         // vm.Containers is the rule's own list, not a copy, so the dialog can change it directly.
         // This snapshot is what restores the list when the dialog is cancelled.
         var originalContainers = new List<ContainerNode>();
         if (rule.InnerRule.Containers[connectionId].Any())
         {
            originalContainers.AddRange(rule.InnerRule.Containers[connectionId]);
         }

         vm.Containers = rule.InnerRule.Containers[connectionId];
         // The filter is cloned so that dialog edits do not touch the rule's filter. The rule's
         // filter is rebuilt below from the dialog's control.
         vm.Filter = rule.InnerRule.Filter[connectionId].Clone();
         vm.ObjectType = objectType;


         // We don't need the full environment, just a subset of it
         var commonData = new CommonConnectionData(LocalConfiguration.Connections[connectionId]);
         LongOperation.Process(commonData.EnsureConnectedAndSchemaCached, new SplashControl());
         vm.ConnectionData = commonData;

         CommonDialogResult result = CommonDialog.GetShowDialogResult(dlg, vm, CommonDialogTypes.OkCancel);

         if (result != CommonDialogResult.Ok)
         {
            rule.InnerRule.Containers[connectionId].Clear();
            rule.InnerRule.Containers[connectionId].AddRange(originalContainers);
            return false;
         }

         rule.InnerRule.Containers[connectionId].Clear();
         rule.InnerRule.Filter[connectionId].Clear();

         // The scopes are rebuilt from the dialog controls, not from the view model. Each selected
         // entry becomes a new ContainerNode keyed by its Id.
         if (dlg.ContainersControl.Entries != null
            && dlg.ContainersControl.Entries.Count > 0)
            rule.InnerRule.Containers[connectionId].AddRange(
               dlg.ContainersControl.Entries.Select(s => new ContainerNode(s.Id)));

         if (dlg.FiltersControl.Filter != null
            && dlg.FiltersControl.Filter.Any())
         {
            foreach (var f in dlg.FiltersControl.Filter)
               rule.InnerRule.Filter[connectionId].Add(f);
         }
         return true;
      }

      /// <summary>
      /// This method moves the selected mapping rule.
      /// </summary>
      /// <param name="condition">the condition to move</param>
      /// <param name="isDownDirection">
      /// Tells whether the move action orients to the end or to the start of the conditions. 
      /// True means the condition will be moved to the end, otherwise to the start.
      /// </param>
      public void MoveMappingCondition(OrientedMappingCondition condition, bool isDownDirection)
      {
         OrientedMappingRule container = GetContainerForChild(condition);

         // Example for moving down in rules [A,B][C]: B is at the edge of its rule, so it moves to
         // index 0 of the next rule, giving [A][B,C]. Moving A down instead swaps within the rule,
         // giving [B,A][C]. Moving C up appends it to the end of the previous rule.
         int edgeIndex = isDownDirection ? container.Count - 1 : 0;
         int orientationOffset = isDownDirection ? 1 : -1;
         int oldConditionIndex = container.IndexOf(condition);


         // The condition will be moved between containers if the given direction requires to check between containers.
         // Otherwise just simply moved inside the container
         if (oldConditionIndex == edgeIndex)
         {
            // The caller must first confirm through CanMoveMappingCondition that a neighbouring
            // rule exists. Otherwise oldContainerIndex plus the offset falls outside MappingRules.
            int oldContainerIndex = MappingPair.ObjectTypesPair.MappingRules.IndexOf(container);

            // The condition does not contain the new location so we need to add it to an existing
            // condition or create a new one based on the direction of the move.
            int newConditionPlacement = isDownDirection ? 0 : MappingPair.ObjectTypesPair.MappingRules[oldContainerIndex + orientationOffset].Count;
            // Inserting into the neighbour before removing from the original rule is safe because
            // they are different rules, so oldConditionIndex still points at the condition.
            MappingPair.ObjectTypesPair.MappingRules[oldContainerIndex + orientationOffset].Insert(newConditionPlacement, condition);
            container.RemoveAt(oldConditionIndex);

            // Remove the original container if there are no conditions.
            if (container.Count == 0)
            {
               // Removing the emptied rule shifts the later rule indexes. Nothing below uses them.
               MappingPair.ObjectTypesPair.MappingRules.Remove(container);
            }
         }
         else
         {
            container.MoveCondition(oldConditionIndex, oldConditionIndex + orientationOffset);
         }
         ApplyChanges();
      }

      /// <summary>
      /// This method returns true if the given item can be moved in the given direction.
      /// </summary>
      /// <param name="condition">the condition to check</param>
      /// <param name="isDownDirection">
      /// Tells whether the move checking action orients to the end or to the start of the conditions. True means the check will be the end, otherwise to the start.
      /// </param>
      /// <returns>True if the given condition can be moved in the indicated orientation, otherwise false.</returns>
      public bool CanMoveMappingCondition(OrientedMappingCondition condition, bool isDownDirection)
      {
         if (condition != null)
         {
            var rule = GetContainerForChild(condition);

            // Check if the condition exist in any rule
            if (rule != null)
            {
               bool isLastRule, isLastCondition;
               if (isDownDirection)
               {
                  // Down is allowed unless the condition is the last one of the last rule. Up is
                  // allowed unless it is the first one of the first rule. A null condition, or one
                  // not found in any rule, cannot move.
                  isLastRule = _mappingPair.ObjectTypesPair.MappingRules.IndexOf(rule) == (_mappingPair.ObjectTypesPair.MappingRules.Count - 1);
                  isLastCondition = rule.IndexOf(condition) == (rule.Count - 1);
                  return !isLastRule || !isLastCondition;
               }

               bool isFirstRule = _mappingPair.ObjectTypesPair.MappingRules.IndexOf(rule) == 0;
               bool isFirstCondition = rule.IndexOf(condition) == 0;
               return !isFirstRule || !isFirstCondition;

            }
         }
         return false;
      }

      /// <summary>
      /// This method applies the changes to the configuration
      /// </summary>
      private void ApplyChanges()
      {
         // The pair is saved first, then the default view over MappingRules is refreshed, because
         // changes inside a rule, such as editing or reordering conditions, do not raise
         // collection change notifications on MappingRules itself.
         LocalConfiguration.SaveObjectTypesPair(_mappingPair.ObjectTypesPair.InnerPair);
         var view = CollectionViewSource.GetDefaultView(_mappingPair.ObjectTypesPair.MappingRules);
         view.Refresh();
      }

      /// <summary>
      /// This method goes back to the previous page
      /// </summary>
      private void Back()
      {
         NavigationHost.GoBack();
      }

      /// <summary>
      /// This method gets the container that holds the condition.
      /// </summary>
      /// <param name="condition">the condition to get the container for</param>
      /// <returns>the mapping rule wrapper that holds the condition</returns>
      private OrientedMappingRule GetContainerForChild(OrientedMappingCondition condition)
      {
         foreach (var rule in _mappingPair.ObjectTypesPair.MappingRules)
         {
            if (rule.Contains(condition))
               return rule;
         }
         return null;
      }

      /// <summary>
      /// This method starts a new mapping run
      /// </summary>
      private void MapNow()
      {
         try
         {
            bool quick = false;

            // A preset IsQuickMapping value skips the Run Now dialog. It is reset to null only
            // after a run starts, so a failed start keeps the preset for the next attempt.
            if (_isQuickMapping != null)
            {
               quick = _isQuickMapping.Value;
            }
            else
            {
               RunNowDialog dlg = new RunNowDialog();
               RunNowDialogViewModel vm = new RunNowDialogViewModel();
               var result = CommonDialog.GetShowDialogResult(dlg, vm, CommonDialogTypes.OkCancel);

               if (result == CommonDialogResult.Cancel)
                  return;

               // In the Run Now dialog, No selects a quick run, OK a normal run, and Cancel starts
               // nothing.
               quick = (result == CommonDialogResult.No);
            }

            if (quick)
            {
               CurrentRunId = LocalConfiguration.StartQuickMappingRun(_mappingPair.ObjectTypesPair.LinkedConnectionsPairId, _mappingPair.ObjectTypesPair.Id);
            }
            else
            {
               CurrentRunId = LocalConfiguration.StartMappingRun(_mappingPair.ObjectTypesPair.LinkedConnectionsPairId, _mappingPair.ObjectTypesPair.Id);
            }

            // The direction flag is set only after the service accepted the start. Status events
            // later overwrite it from IsUnmappingRun.
            IsUnmapping = false;

            _isQuickMapping = null;
         }
         catch (CommunicationException)
         {
            // Communication failures are rethrown so that they propagate to the caller. Any other
            // failure is shown to the user and swallowed.
            throw;
         }
         catch (Exception ex)
         {
            QCMessageBox.Show(ex.Message, "Map Now run failed");
         }
      }

      /// <summary>
      /// determines if mapping operations are allowed.
      /// </summary>
      /// <returns>True if mapping operations should be enabled</returns>
      private bool CanDoMappingOperations()
      {
         return true;
      }

      /// <summary>
      /// This method starts a new unmapping run
      /// </summary>
      private void Unmap()
      {
         try
         {
            CurrentRunId = LocalConfiguration.StartUnmappingRun(_mappingPair.ObjectTypesPair.LinkedConnectionsPairId, _mappingPair.ObjectTypesPair.Id);
            IsUnmapping = true;
         }
         catch (CommunicationException)
         {
            throw;
         }
         catch (Exception ex)
         {
            QCMessageBox.Show(ex.Message, "Map Now run failed");
         }
      }

      /// <summary>
      /// This method shows the scheduler for this connection pair.
      /// </summary>
      private void Schedule()
      {
         LocalConfiguration.SchedulingManager.ShowMappingScheduleDialog(_mappingPair.ObjectTypesPair.LinkedConnectionsPairId, _mappingPair.ObjectTypesPair.Id);
      }


      #endregion

      #region Callbacks
      /// <summary>
      /// Receives the MappingStatusChanged event from the configuration service host
      /// </summary>
      /// <param name="e"> The event object that contains all data</param>
      public void OnMappingStatusChanged(MappingStatusEventArgs e)
      {
         // One callback receives status events for every pair. Only events for this page's object
         // types pair are handled here, and filtering happens before the timestamp is recorded, so
         // other pairs never advance _lastEventTime.
         if (e.LinkedObjectTypesPairId != _mappingPair.ObjectTypesPair.Id)
            return;

         // filter out the out-of-sequence events
         if (_lastEventTime != null && DateTime.Compare(_lastEventTime.Value, e.Time) > 0)
            return;

         MappingStatus stat = e.Status;

         _lastEventTime = e.Time;
         // The run id is taken from every accepted event. This includes runs started elsewhere,
         // such as by a schedule, so Apply and Abort target whichever run last reported for this
         // pair.
         CurrentRunId = stat.RunId;

         // This starts from the current status, so a stage and mode combination with no matching
         // case leaves the status unchanged.
         MappingRunStatus newStatus = Status;
         ExecutionMode mode = stat.Mode;

         switch (stat.Stage)
         {
            case ExecutionStage.InProgress:
            case ExecutionStage.Started:
               // Return to Test Mode state...
               switch (mode)
               {
                  case ExecutionMode.TestMode:
                  case ExecutionMode.Full:
                     newStatus = MappingRunStatus.TestMode;
                     break;
                     
                  case ExecutionMode.ApplyChanges:
                     newStatus = MappingRunStatus.ApplyMode;
                     break;
                     
                  default:
                     break;
               }
               break;
               
            case ExecutionStage.Finished:
               // A completed run counts as failed whenever its counters contain an error counter,
               // even though the stage itself reports completion.
               CurrentRunStatus = QcCounterCollectionUtils.HasErrorCounters(stat.Counters)
                  ? RunStatus.Failed : RunStatus.Success;
               switch (mode)
               {
                  // Only Undetermined mode lands in TestModeCompleted, the state that lets the
                  // results be applied. A completed QuickTest run goes straight to
                  // ApplyModeCompleted, like an Apply run.
                  case ExecutionMode.TestMode:
                     newStatus = MappingRunStatus.TestModeCompleted;
                     break;

                  case ExecutionMode.ApplyChanges:
                  case ExecutionMode.Full:
                     newStatus = MappingRunStatus.ApplyModeCompleted;
                     break;
                     
                  default:
                     break;
               }
               break;
               
            case ExecutionStage.Failed:
               newStatus = MappingRunStatus.Error;
               CurrentErrorMessage = stat.ErrorMessage;
               CurrentRunStatus = RunStatus.Failed;
               break;
               
            case ExecutionStage.Stopped:
               newStatus = MappingRunStatus.Stopped;
               CurrentErrorMessage = stat.ErrorMessage;
               CurrentRunStatus = RunStatus.Failed;
               break;
               
            default:
               // An unknown stage throws here, before any status, date or counters change.
               throw new ArgumentOutOfRangeException();
         }

         // LastRunDate is updated only for the end states that close a run: applied, stopped or
         // error. It is not updated for TestModeCompleted, which still waits for Apply.
         switch (newStatus)
         {
            case MappingRunStatus.ApplyModeCompleted:
            case MappingRunStatus.Stopped:
            case MappingRunStatus.Error:
                LastRunDate = _lastEventTime;
                break;
         }

         // IsUnmapping is set before Status because the Status setter raises its notification and
         // runs StatusChanged. Anything reacting to the new status therefore already sees the
         // correct direction.
         if (newStatus != Status)
         {
            IsUnmapping = stat.IsUnmappingRun;
            Status = newStatus;
         }

         // Counters are filled after Status is assigned. StatusChanged may first clear LogItems
         // when entering TestMode, and FillCounters reads Status to set EditMode, so this order
         // decides both whether a fresh entry is created and whether it is editable.
         FillCounters(stat, mode);
      }

      /// <summary>
      /// Receives the TestModeStatusChanged event from the configuration service host
      /// </summary>
      /// <param name="e"> The event object that contains all data</param>
      public void OnTestModeMappingCountersChanged(TestModeMappingCountersChangedEventArgs e)
      {
         // Counter events for any run other than the current one are ignored. CurrentRunId stays
         // -1 until a run starts or a status event arrives, so no counters are shown before that.
         if (CurrentRunId != e.MappingRunId)
            return;

         // filter out the out-of-sequence events
         if (_lastEventTime != null && DateTime.Compare(_lastEventTime.Value, e.Time) > 0)
            return;

         _lastEventTime = e.Time;

         if (LogItems.Count > 0)
         {
            // Test mode counters are always written to the single entry at index 0 with
            // Undetermined mode. Nothing happens if that entry has not been created yet by a
            // status event.
            LogItems[0].SetCounterValues(e.Counters, ExecutionMode.TestMode);
         }
      }


      /// <summary>
      /// Keeps at most one log entry, at index 0. The entry is created on the first status event of
      /// a run and reused for every later event until StatusChanged clears the list.
      /// </summary>
      private void FillCounters(MappingStatus stat, ExecutionMode mode)
      {
         var changed = LogItems.Count > 0 ? LogItems[0] : null;

         if (changed == null)
         {
            // The run id and unmapping flag are captured only when the entry is created. Later
            // events update the counters only.
            changed = new MappingRunItemEntry
            {
               RunId = stat.RunId,
               IsUnmappingRun = stat.IsUnmappingRun,

               LeftConnectionId = _mappingPair.ObjectTypesPair.LeftConnectionId,
               LeftConnectionName = _mappingPair.LeftConnectionName,

               RightConnectionId = _mappingPair.ObjectTypesPair.RightConnectionId,
               RightConnectionName = _mappingPair.RightConnectionName
            };

            LogItems.Add(changed);
         }

         // The entry becomes editable only while the run waits in TestModeCompleted for Apply.
         changed.EditMode = Status == MappingRunStatus.TestModeCompleted;
         changed.SetCounterValues(stat.Counters, mode);
      }

      /// <summary>
      /// Handle change in status
      /// </summary>
      /// <param name="oldStatus">Old status</param>
      /// <param name="newStatus">New Status</param>
      private void StatusChanged(MappingRunStatus oldStatus, MappingRunStatus newStatus)
      {
         if (oldStatus != newStatus)
         {
            // Entering NotRunning or TestMode discards the previous run's log entry, so a new test
            // run starts with an empty list.
            if (newStatus == MappingRunStatus.NotRunning || newStatus == MappingRunStatus.TestMode)
            {
               LogItems.Clear();
            }

            // Every state except NotRunning keeps the run panel visible, including Stopped and
            // Error. The panel is hidden only when RunClose sets NotRunning.
            switch (newStatus)
            {
               case MappingRunStatus.NotRunning:
                  IsRunning = false;
                  break;

               case MappingRunStatus.TestMode:
               case MappingRunStatus.TestModeCompleted:
               case MappingRunStatus.ApplyMode:
               case MappingRunStatus.ApplyModeCompleted:
               case MappingRunStatus.Stopped:
               case MappingRunStatus.Error:
                  IsRunning = true;
                  break;

               default:
                  // A status value not listed here throws after LogItems may already have been
                  // cleared, and after the Status field and its notification have already changed.
                  throw new ArgumentOutOfRangeException();
            }
         }
      }

      #endregion
      #region Private Methods

      /// <summary>
      /// Applies changes.
      /// </summary>
      private void Apply()
      {
         try
         {
            // Commits the run that CurrentRunId refers to, which is the one waiting in
            // TestModeCompleted for confirmation.
            LocalConfiguration.CommitMappingRun(CurrentRunId);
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

      /// <summary>
      /// Handles the run page's close event
      /// </summary>
      private void RunClose()
      {
         // Setting NotRunning clears LogItems and hides the run panel through StatusChanged. It
         // does not stop a run on the service.
         Status = MappingRunStatus.NotRunning;
      }

      /// <summary>
      /// Stops a running mapping run or unmapping run
      /// </summary>
      private void Abort()
      {
         // Sends a stop request for CurrentRunId. The UI changes only when the service reports the
         // Aborted stage.
         LocalConfiguration.StopMappingRun(CurrentRunId);
      }

      #endregion
   }
}
