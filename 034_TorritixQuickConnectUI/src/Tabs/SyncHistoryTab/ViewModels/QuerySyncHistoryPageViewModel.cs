/*
 * Drives the query sync history page, where the user picks a connection and an object type and
 * then searches operation results for them within a date range. Picking a connection builds
 * connection data and connects and caches the schema behind a splash control. It then swaps in the
 * new data and disposes the old, chooses a default object type and rebuilds the search list. The
 * search list exists only while both a connection and an object type are selected, and is null
 * otherwise. CreateChannel turns the list's filters, the selection and the dates into a query for
 * the sync history reader.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Torritix.QuickConnect.Calculators;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.DataContexts;
using Torritix.QuickConnect.UI.UICommon.CommonControls.ViewModels;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.UnifiedConnectorModel;
using NLog;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using System.Windows;
using Torritix.QuickConnect.UI.BasicControls;
using Torritix.QuickConnect.UI.BasicControls.ViewModels;

namespace Torritix.QuickConnect.UI.Tabs.SyncHistoryTab.ViewModels
{
    /// <summary>
    /// Implements DataContext for QuerySyncHistoryPage
    /// </summary>
    public class QuerySyncHistoryPageViewModel : ViewModelBase, ISearchListChannelCreator
    {
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

        private ICommand backCommand;
        private ICommand selectConnectionCommand;
        private ICommand selectObjectTypeCommand;

        private ConnectionData selectedConnectionData;
        private ClassSchemaDefinition selectedClassSchema;

        /// <summary>
        /// The date range defaults to the last week, and any change restarts the current search.
        /// </summary>
        DateTimeIntervalControlViewModel filterByDateViewModel = new DateTimeIntervalControlViewModel(true, DateTimeIntervalType.LastWeek);
        private SearchList _searchList;

        /// <summary>
        /// Class constructor.
        /// </summary>
        public QuerySyncHistoryPageViewModel()
        {
            // StartSearch does nothing while no search list exists, for example before a
            // connection is chosen.
            filterByDateViewModel.DateTimeChanged += vm => StartSearch();
        }

        /// <summary>
        /// Gets SelectConnectionCommand.
        /// </summary>
        public ICommand SelectConnectionCommand { get { return selectConnectionCommand ?? (selectConnectionCommand = new DelegateCommand<object>(o => SelectConnection())); } }

        /// <summary>
        /// Gets SelectObjectTypeCommand.
        /// </summary>
        public ICommand SelectObjectTypeCommand { get { return selectObjectTypeCommand ?? (selectObjectTypeCommand = new DelegateCommand<object>(o => SelectObjectType())); } }

        private void SelectObjectType()
        {
            // An object type can only be picked from a selected connection's schema classes.
            if (SelectedConnectionData == null)
                return;

            var vm = new ClassSelectionDialogViewModel(SelectedConnectionData.ConnectorSchemaClasses);
            var page = new ClassSelectionDialog();

            var isSelected = CommonDialog.ShowDialog(page, vm);
            // ShowDialog returns a nullable bool; null and false both leave the selection as it
            // is.
            if (isSelected ?? false)
            {
                // This goes through the setter, so picking the same class again does not rebuild
                // the search list.
                SelectedClassSchema = vm.SelectedClass;
            }
        }

        private void SelectConnection()
        {
            var vm = new ConnectionSelectionDialogViewModel();
            var page = new ConnectionSelectionDialog();

            var isSelected = CommonDialog.ShowDialog(page, vm);
            if (isSelected ?? false)
            {
                // If connecting fails, SetSelectedConnection shows a message and the previous
                // connection stays selected.
                this.SetSelectedConnection(vm.SelectedConnection);
            }
        }

        /// <summary>
        /// Gets BackCommand.
        /// </summary>
        public ICommand BackCommand { get { return backCommand ?? (backCommand = new DelegateCommand<object>(o => GoBack())); } }

        /// <summary>
        /// Gets FilterByDateViewModel
        /// </summary>
        public DateTimeIntervalControlViewModel FilterByDateViewModel
        {
            get
            {
                return this.filterByDateViewModel;
            }
        }

        /// <summary>
        /// Gets SelectedConnectionData.
        /// </summary>
        public ConnectionData SelectedConnectionData
        {
            get { return selectedConnectionData; }
            set
            {
                // Both old values are read first: the old data is disposed after the swap, and the
                // old schema is handed to the default-class helper.
                var oldConnectionData = selectedConnectionData;
                var oldSchema = SelectedClassSchema;

                selectedConnectionData = value;
                DisposeConnectionData(oldConnectionData);

                Notify("SelectedConnectionData");

                // This writes the field directly instead of using the SelectedClassSchema setter,
                // which would skip an unchanged reference and rebuild the search list a second
                // time; exactly one rebuild follows below.
                selectedClassSchema = DefaultClassSelectionHelper.GetDefaultClassSchema(value, oldSchema, null);
                Notify("SelectedClassSchema");

                RecreateSearchList();
            }
        }

        /// <summary>
        /// Gets SelectedClassSchema
        /// </summary>
        public ClassSchemaDefinition SelectedClassSchema
        {
            get { return selectedClassSchema; }

            set
            {
                // The same instance counts as no change, so there is no notice and no rebuild.
                if (ReferenceEquals(value, selectedClassSchema))
                    return;

                selectedClassSchema = value;

                Notify("SelectedClassSchema");

                RecreateSearchList();
            }
        }

        /// <summary>
        /// Gets SelectedConnection.
        /// </summary>
        public ServiceModel.Internal.Connection SelectedConnection
        {
            get { return selectedConnectionData != null ? selectedConnectionData.Connection : null; }
        }

        /// <summary>
        /// Sets selected connection.
        /// </summary>
        /// <param name="connection">Connection.</param>
        /// <returns>Returns true if connection selected successfully, false otherwise.</returns>
        public bool SetSelectedConnection(ServiceModel.Internal.Connection connection)
        {
            // Re-selecting the current connection returns true without reconnecting, and passing
            // null while nothing is selected also returns here.
            if (ReferenceEquals(connection, SelectedConnection))
                return true;

            // A null connection clears the selection: no connect step runs, and the search list
            // becomes null.
            var connectionData = (connection != null) ? new CommonConnectionData(connection) : null;

            try
            {
                if (connectionData != null)
                {
                    // The connect and schema-caching step runs before anything is assigned, so if
                    // it throws, the current selection is untouched.
                    LongOperation.Process(connectionData.EnsureConnectedAndSchemaCached, new SplashControl());
                }

                SelectedConnectionData = connectionData;
                Notify("SelectedConnection");
                return true;
            }
            catch (Exception ex)
            {
                _log.DebugException("Unable to connect or get schema:", ex);
                // The new data is disposed because it was never stored, and the previous selection
                // is kept.
                DisposeConnectionData(connectionData);
                QCMessageBox.Show(ex.Message, "Connection failed");
            }
            return false;
        }

        /// <summary>
        /// Sets initial(first available) values for Connection and Objecttype.
        /// </summary>
        /// <returns>Returns true if values set, false otherwise.</returns>
        public bool SetInitialConnection()
        {
            // With no connections configured, null is passed, which clears any selection and
            // returns true.
            var selectedConnection = LocalConfiguration.Connections.Count > 0 ?
                                     LocalConfiguration.Connections[0] :
                                     null;

            return SetSelectedConnection(selectedConnection);
        }

        /// <summary>
        /// Gets or sets SearchList
        /// </summary>
        public SearchList SearchList
        {
            get
            {
                return _searchList;
            }
            set
            {
                _searchList = value;
                Notify("SearchList");
            }
        }

        /// <summary>
        /// ISearchListChannelCreator implementation
        /// </summary>
        public Guid CreateChannel(IQcSyncHistory syncHistoryReader, PropertyFilter[] filters)
        {
            // Each list filter is applied to both the source and the target object of an
            // operation.
            var side = OperationSide.SourceObject | OperationSide.TargetObject;
            var operationFilters = new OperationPropertyFilter[filters.Length];

            for (int i = 0; i < filters.Length; i++)
                operationFilters[i] = new OperationPropertyFilter(filters[i], side);


            // This needs SelectedConnection and selectedClassSchema to be non-null;
            // RecreateSearchList only builds a search list when both are set.
            var resultFilter = new OperationResultsQueryFilter
            {
                ConnectionId = SelectedConnection.Id,
                QueryBySourceSide = false,
                ObjectType = selectedClassSchema.Name,
                FromDate = filterByDateViewModel.DateFrom,
                ToDate = filterByDateViewModel.DateTo,
                Filter = operationFilters
            };

            return syncHistoryReader.CreateOperationResultsChannel(resultFilter);
        }

        #region Helper methods

        /// <summary>
        /// Disposes ConnectionData if it implements IDisposable interface.
        /// </summary>
        /// <param name="connectionData">Connection data.</param>
        private static void DisposeConnectionData(ConnectionData connectionData)
        {
            // A null argument fails the type test, so null is accepted and nothing happens.
            if (connectionData is IDisposable)
                ((IDisposable)connectionData).Dispose();
        }

        private void GoBack()
        {
            // The current connection data is released before navigating back.
            DisposeConnectionData(selectedConnectionData);
            NavigationHost.GoBack();
        }

        private void RecreateSearchList()
        {
            // Both a connection and an object type are required; otherwise the list is set to
            // null, so no search can run without them.
            if (selectedConnectionData != null && selectedClassSchema != null)
            {
                // Works out which attributes of the selected class are in use, from the workflows,
                // connections, linked connection pairs, password sync rules and extensions in the
                // local configuration.
                var calc = new UsedAttributesCalculator(
                                    LocalConfiguration.Workflows,
                                    LocalConfiguration.Connections,
                                    LocalConfiguration.GetLinkedConnectionsPairs(),
                                    LocalConfiguration.GetPasswordSynchronizationRules().Values,
                                    LocalConfiguration.ExtensionsManager);

                var usedAttributes = calc.CalculateUsedAttributes(selectedClassSchema.Name,
                                                                  selectedConnectionData.GetAttributes(selectedClassSchema.Name),
                                                                  this.SelectedConnection,
                                                                  selectedConnectionData.ConnectorConfig);
                
                // The columns are built from the used-attribute schema and import attributes that
                // the calculator returned.
                var properties = PropertyDescriptorsFactory.CreateOperationResultExtendedPropertyDescriptors(
                                    SelectedConnectionData.ConnectorConfig,
                                    usedAttributes.UsedAttributesSchema,
                                    SelectedConnection,
                                    usedAttributes.AttributesForImport);


                // This view model is passed to the item provider as the ISearchListChannelCreator
                // that supplies CreateChannel.
                var itemProvider = new OperationResultItemProvider(this, false);
                var dialogFactory = new RunHistoryByQueryOperationDialogFactory(
                                            LocalConfiguration.SyncHistory,
                                            SelectedConnection,
                                            SelectedConnectionData.ConnectorConfig);

                // Replacing the list raises a change notice, so the page binds to the new columns.
                this.SearchList = new OperationResultsSearchList(properties, itemProvider, dialogFactory, true);
            }
            else
            {
                this.SearchList = null;
            }
        }

        private void StartSearch()
        {
            if (this.SearchList != null)
                this.SearchList.StartSearch();
        }

        #endregion
    }
}
