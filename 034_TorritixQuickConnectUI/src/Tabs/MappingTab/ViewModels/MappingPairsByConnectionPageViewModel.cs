/*
 * View model for the page that lists one connection's mapping pairs, with commands to add, edit,
 * run, delete and go back. The constructor attaches two handlers to LocalConfiguration.Callback,
 * and they stay attached until DeinitializeMappingRunCallbacks is called. Each status or counter
 * event is passed to every pair in the list. Adding runs a two-page wizard and puts a pair in the
 * list only when a new one was created. Deleting first checks for workflow steps and password sync
 * rules that use the pair, then updates the stored configuration, and only then removes the pair
 * from the list.
 */
using NLog;

namespace Torritix.QuickConnect.UI.Tabs.MappingTab.ViewModels
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Input;
    using DataContexts;
    using Microsoft.Win32;
    using CommonDialog = Torritix.QuickConnect.UnifiedConnectorModel.UI.CommonDialog;
    using ServiceModel.Internal;
    using UI;
    using UI.UICommon.MVVMCommon;
    using UI.UICommon.Wizard;
    using UnifiedConnectorModel.UI;
    using Utils;
    using ServiceModel = ServiceModel.Internal;

    public class MappingPairsByConnectionPageViewModel : ViewModelBase
    {
        #region Setup & Orchestration

        public MappingPairsByConnection MappingsByConnection
        {
            get
            {
                return _mappingsByConnection;
            }
        }

        /// <summary>
        /// Set once in the constructor; the commands, the counters and both callback handlers all
        /// read this one group.
        /// </summary>
        private readonly MappingPairsByConnection _mappingsByConnection;
        private ICommand _addMappingPairCommand;
        private ICommand _editMappingPairCommand;
        private ICommand _mapNowCommand;
        private ICommand _deleteMappingPairCommand;
        private ICommand _backCommand;

        /// <summary>
        /// Counts the pairs whose object types pair has no mapping rules. For example, pairs with
        /// 2, 0 and 0 rules give 2. It returns 0 when no group was given.
        /// </summary>
        public int UnconfiguredRulesCount
        {
            get
            {
                if (_mappingsByConnection == null)
                {
                    return 0;
                }

                return _mappingsByConnection.MappingPairs.Where(p => p.ObjectTypesPair.MappingRules.Count == 0).Count();
            }
        }

        /// <summary>
        /// Page title: the text "Connection: " followed by the group's connection name.
        /// </summary>
        public string DisplayView
        {
            get
            {
                return string.Format("Connection: {0}", _mappingsByConnection.ConnectionName);
            }
        }

        /// <summary>
        /// The command is built on first read and then cached, so every binding shares one
        /// instance; its parameter is ignored.
        /// </summary>
        public ICommand AddMappingPairCommand
        {
            get
            {
                if (_addMappingPairCommand == null)
                {
                    _addMappingPairCommand = new UI.UICommon.MVVMCommon.DelegateCommand<object>(o => AddMappingPair());
                }
                return _addMappingPairCommand;
            }
        }

        /// <summary>
        /// The binding passes the clicked ExtendedMappingPair as the command parameter.
        /// </summary>
        public ICommand EditMappingPairCommand
        {
            get
            {
                if (_editMappingPairCommand == null)
                {
                    _editMappingPairCommand = new UI.UICommon.MVVMCommon.DelegateCommand<ExtendedMappingPair>(EditMappingPair);
                }
                return _editMappingPairCommand;
            }
        }

        public ICommand MapNowCommand
        {
            get
            {
                if (_mapNowCommand == null)
                {
                    _mapNowCommand = new UI.UICommon.MVVMCommon.DelegateCommand<ExtendedMappingPair>(MapNow);
                }
                return _mapNowCommand;
            }
        }

        public ICommand DeleteMappingPairCommand
        {
            get
            {
                if (_deleteMappingPairCommand == null)
                {
                    _deleteMappingPairCommand = new UI.UICommon.MVVMCommon.DelegateCommand<ExtendedMappingPair>(DeleteMappingPair);
                }
                return _deleteMappingPairCommand;
            }
        }

        public ICommand BackCommand
        {
            get
            {
                if (_backCommand == null)
                {
                    _backCommand = new UI.UICommon.MVVMCommon.DelegateCommand<object>(o => NavigationHost.GoBack());
                }
                return _backCommand;
            }
        }

        /// <summary>
        /// Subscribes at once, so every instance must later call DeinitializeMappingRunCallbacks to
        /// detach its handlers.
        /// </summary>
        public MappingPairsByConnectionPageViewModel(MappingPairsByConnection mappingsByConnection)
        {
            _mappingsByConnection = mappingsByConnection;
            InitializeMappingRunCallbacks();
        }

        #endregion

        #region Callback chain

        private void InitializeMappingRunCallbacks()
        {
            LocalConfiguration.Callback.OnMappingStatusChanged += Callback_OnMappingStatusChanged;
            LocalConfiguration.Callback.OnTestModeMappingCountersChanged += Callback_OnTestModeMappingCountersChanged;
        }

        /// <summary>
        /// Removes exactly the two handlers that InitializeMappingRunCallbacks added.
        /// </summary>
        public void DeinitializeMappingRunCallbacks()
        {
            LocalConfiguration.Callback.OnMappingStatusChanged -= Callback_OnMappingStatusChanged;
            LocalConfiguration.Callback.OnTestModeMappingCountersChanged -= Callback_OnTestModeMappingCountersChanged;
        }
        #endregion

        #region Mapping pair actions

        /// <summary>
        /// CreateOrFindLinkedObjectTypesPair either returns a stored pair or creates one, and it
        /// overwrites the initial true through the out parameter. An existing pair is therefore not
        /// added to the list a second time.
        /// </summary>
        public void AddMappingPair(MappingPairData data)
        {
            var pairCreated = true;
            var createdPair = data.CreateOrFindLinkedObjectTypesPair(out pairCreated);
            if (pairCreated)
            {
                AddMappingPairToUI(data, createdPair);
            }
        }

        /// <summary>
        /// The source connection becomes the left side and the target the right side. Only the left
        /// side gets the big icon; both sides get the small icon, requested with the true argument.
        /// </summary>
        private void AddMappingPairToUI(MappingPairData data, ServiceModel.LinkedObjectTypesPair pair)
        {
            // Visualize
            MappingsByConnection.MappingPairs.Add(new ExtendedMappingPair
            {
                ObjectTypesPair = new Common.Configuration2.OrientedLinkedObjectTypesPair(pair, data.SourceConnectionData.Connection.Id, data.TargetConnectionData.Connection.Id),
                LeftConnectionName = data.SourceConnectionData.Connection.Name,
                RightConnectionName = data.TargetConnectionData.Connection.Name,
                LeftConnectionBigIcon = LocalConfiguration.GetIconSourceForConnector(data.SourceConnectionData.ConnectorConfig.Id),
                LeftConnectionIcon = LocalConfiguration.GetIconSourceForConnector(data.SourceConnectionData.ConnectorConfig.Id, true),
                RightConnectionIcon = LocalConfiguration.GetIconSourceForConnector(data.TargetConnectionData.ConnectorConfig.Id, true),
            });
        }

        /// <summary>
        /// If this types pair is the only one in its linked connections pair, the whole connections
        /// pair is deleted. Otherwise only its id is removed and the connections pair is saved. For
        /// example, with three types pairs, two remain. The list is changed after the
        /// configuration.
        /// </summary>
        public void DeleteMappingPair(ServiceModel.LinkedObjectTypesPair pair)
        {
            var linkedConnectionsPair = LocalConfiguration.GetLinkedConnectionsPair(pair.LinkedConnectionsPairId);
            if(linkedConnectionsPair.LinkedObjectTypePairs.Count == 1 && linkedConnectionsPair.LinkedObjectTypePairs[0].Id == pair.Id)
            {
                LocalConfiguration.LinkedPairs.DeleteItem(linkedConnectionsPair.Id, true);
            }
            else
            {
                linkedConnectionsPair.LinkedObjectTypePairs.Remove(pair.Id);
                LocalConfiguration.LinkedPairs.SetItemData(linkedConnectionsPair, true);
            }
            DeleteMappingPairFromList(pair);
            // Refreshes the default collection view over the list, so bound controls show the
            // removal with their current sort or filter.
            CollectionViewSource.GetDefaultView(_mappingsByConnection.MappingPairs).Refresh();
        }
        #endregion

        #region Commands

        /// <summary>
        /// Looks the connection up again by id, because it may have been deleted since the page was
        /// built. Connecting and schema caching run behind a splash control before the wizard
        /// opens.
        /// </summary>
        private void AddMappingPair()
        {
            try
            {
                var sourceConnection = LocalConfiguration.Connections.GetConnectionById(_mappingsByConnection.ConnectionId);
                if (sourceConnection != null)
                {
                    var sourceConnectionData = new CommonConnectionData(sourceConnection);

                    LongOperation.Process(sourceConnectionData.EnsureConnectedAndSchemaCached, new SplashControl());

                    // The wizard fills data, and the OK callback reads it. Data is disposed at the
                    // end of this block.
                    using (var data = new MappingPairData() { SourceConnectionData = sourceConnectionData })
                    {
                        NavigationWizard.ShowWizardDialog(
                            new AddMapping_Page1 { NextPage = new AddMapping_Page2() }, data, "Add mapping pair", isOk =>
                            {
                                if (isOk)
                                {
                                    // add only mapping pair instance
                                    this.AddMappingPair(data);
                                }
                            });
                    }
                    // Skips the not-found message below, which is reached only when the lookup
                    // returned null.
                    return;
                }
                QCMessageBox.Show("It seems it was deleted.", string.Format("Can't find the connection {0}", _mappingsByConnection.ConnectionName));
            }
            catch (Exception ex)
            {
                QCMessageBox.Show(ex, string.Format("Error while connecting to source connection ({0})", _mappingsByConnection.ConnectionName));
            }
        }

        /// <summary>
        /// Opens the pair's page with the view model the pair already holds, so edits act on that
        /// same instance.
        /// </summary>
        private void EditMappingPair(ExtendedMappingPair pair)
        {
            var pairViewModel = pair.PageViewModel;
            var pairPage = new MappingPairPage { DataContext = pairViewModel };
            NavigationHost.GotoPage(pairPage);
        }

        /// <summary>
        /// Opens the run dialog first; Cancel leaves the page and the pair unchanged.
        /// </summary>
        private void MapNow(ExtendedMappingPair pair)
        {
            var pairViewModel = pair.PageViewModel;
            var pairPage = new MappingPairPage { DataContext = pairViewModel };

            var dialog = new RunNowDialog();
            var viewModel = new RunNowDialogViewModel();

            var result = CommonDialog.GetShowDialogResult(dialog, viewModel);
            if (result == CommonDialogResult.Cancel)
            {
                return;
            }

            // As on the pair's page: No selects a quick run, OK the full mapping.
            pairViewModel.IsQuickMapping = result == CommonDialogResult.No;

            // Navigates to the pair's page before running, so the run starts from the page that
            // shows its progress.
            NavigationHost.GotoPage(pairPage);
            pairViewModel.MapNowCommand.Execute(null);
        }

        /// <summary>
        /// True when any step of any workflow refers to this types pair's id.
        /// </summary>
        private bool HasRunStepsLinks(ExtendedMappingPair pair)
        {
            return LocalConfiguration.Workflows.SelectMany(w => w.Steps).Any(s => s.LinkedObjectTypesPairId == pair.ObjectTypesPair.Id);
        }

        /// <summary>
        /// Asks the service client for the password synchronization rules and checks whether any of
        /// them refers to this types pair's id.
        /// </summary>
        private bool HasPassSyncLinks(ExtendedMappingPair pair)
        {
            return LocalConfiguration.QcServiceClient.GetPasswordSynchronizationRules().Values.Any(r => r.LinkedObjectTypesPairId == pair.ObjectTypesPair.Id);
        }

        /// <summary>
        /// Workflow steps are checked before password sync rules, so the user sees at most one
        /// blocking message.
        /// </summary>
        private void DeleteMappingPair(ExtendedMappingPair pair)
        {
            if (HasRunStepsLinks(pair))
            {
                QCMessageBox.Show("You must delete all synchronization steps related to this object pair before you can delete it.", "Failed to delete this mapped object pair");
                _log.Debug("Cannot delete mapped object pair due steps related to it are existing");
                return;
            }

            if (HasPassSyncLinks(pair))
            {
                QCMessageBox.Show("You must delete all password synchronization steps related to this object pair before you can delete it.", "Failed to delete this mapped object pair");
                _log.Debug("Cannot delete mapped object pair due password sync steps related to it are existing");
                return;
            }
            // proceeding to deletion
            var dialogResult = QCMessageBox.Show("Are you sure you want to delete this mapping pair?", "Delete this mapping pair?", InformationWindowType.YesNo);
            // Deletes only on an explicit Yes; a false or null result leaves everything unchanged.
            if (dialogResult.GetValueOrDefault() && dialogResult.HasValue)
            {
                // Passes the inner service-model pair to the overload that updates the stored
                // configuration and the list.
                DeleteMappingPair(pair.ObjectTypesPair.InnerPair);
            }
        }

        private void DeleteMappingPairFromList(ServiceModel.LinkedObjectTypesPair pair)
        {
            DeleteMappingPairFromList(pair.Id);
        }

        /// <summary>
        /// Removes the first displayed pair with a matching id; if none matches, the list is
        /// unchanged.
        /// </summary>
        private void DeleteMappingPairFromList(Guid typesPairId)
        {
            var pair = _mappingsByConnection.MappingPairs.FirstOrDefault(disp => disp.ObjectTypesPair.Id == typesPairId);
            if (pair != null)
            {
                _mappingsByConnection.MappingPairs.Remove(pair);
            }
        }

        #endregion

        #region Callback handlers

        /// <summary>
        /// Each pair receives every status event and handles it in its own OnMappingStatusChanged.
        /// </summary>
        private void Callback_OnMappingStatusChanged(object sender, MappingStatusEventArgs e)
        {
            foreach (var pair in _mappingsByConnection.MappingPairs)
            {
                pair.OnMappingStatusChanged(e);
            }
        }

        /// <summary>
        /// Test-mode counter events are passed on in the same way, to every pair in the list.
        /// </summary>
        private void Callback_OnTestModeMappingCountersChanged(object sender, TestModeMappingCountersChangedEventArgs e)
        {
            foreach (var pair in _mappingsByConnection.MappingPairs)
            {
                pair.OnTestModeMappingCountersChanged(e);
            }
        }

        #endregion
        /// <summary>
        /// Returns the connection name, or null when no group was given.
        /// </summary>
        public override string ToString()
        {
            if(_mappingsByConnection != null)
            {
                return _mappingsByConnection.ConnectionName;
            }
            return null;
        }
        private static Logger _log = LogManager.GetCurrentClassLogger();
    }
}
