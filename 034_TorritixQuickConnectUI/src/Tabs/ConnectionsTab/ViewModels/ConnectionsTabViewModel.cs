/*
 * Backs the Connections tab by mirroring every connection in LocalConfiguration.Connections as a
 * ConnectionItem in one list, shown through its default WPF collection view with a custom sort and
 * a name filter. When the connections manager raises a Changed notification, the list is cleared
 * and rebuilt in place and the view is refreshed, so the filter and sort apply again. The sort
 * criterion is stored in user settings and read back at start. The filter text comes from a
 * TextFilterControlViewModel whose FilterEvent triggers the same refresh. Adding goes through a
 * wizard, and deleting is refused while any workflow step or mapping pair still references the
 * connection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.BasicControls.ViewModels;
using Torritix.QuickConnect.UI.DataContexts;
using Torritix.QuickConnect.UI.Enums;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.UI.UICommon.Wizard;
using Torritix.QuickConnect.UI.Utils;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using NLog;

namespace Torritix.QuickConnect.UI.Tabs.ConnectionsTab.ViewModels
{
    /// <summary>
    /// ViewModel class for Connections tab.
    /// </summary>
    public class ConnectionsTabViewModel : ViewModelBase
    {
        /// <summary>
        /// Represents comparer for connection items, uses under business model sorting.
        /// </summary>
        public class ConnectionItemsComparer : IComparer
        {
            #region Public fields

            /// <summary>
            /// Comparison criteria.
            /// </summary>
            public ConnectionsSort _currentSort;

            #endregion

            #region Public accessors

            /// <summary>
            /// InitializeSortAndFilter passes the criterion read from user settings; ItemsSort
            /// later overwrites the public _currentSort field on this same instance, so the view's
            /// CustomSort never has to be replaced.
            /// </summary>
            public ConnectionItemsComparer(ConnectionsSort initialSort)
            {
                this._currentSort = initialSort;
            }

            #endregion

            #region IComparer interface members

            /// <summary>
            /// Chooses the comparison chain from _currentSort and hands
            /// CompareUtils.MultipleSortCompare the primary comparison first and the secondary one
            /// after it; an unlisted sort value returns 0 and treats every pair as equal.
            /// </summary>
            public int Compare(object x, object y)
            {
                ConnectionItem item1 = x as ConnectionItem;
                ConnectionItem item2 = y as ConnectionItem;

                switch (_currentSort)
                {
                    case ConnectionsSort.Name:
                        {
                            return CompareUtils.MultipleSortCompare(item1, item2,
                                new Func<ConnectionItem, ConnectionItem, int>(CountConnectorNameDiff),
                                new Func<ConnectionItem, ConnectionItem, int>(CountConnectorTypeDiff));
                        }

                    case ConnectionsSort.UsageInSteps:
                        {
                            return CompareUtils.MultipleSortCompare(item1, item2,
                                new Func<ConnectionItem, ConnectionItem, int>(CountUsageInStepsDiff),
                                new Func<ConnectionItem, ConnectionItem, int>(CountConnectorNameDiff));
                        }

                    case ConnectionsSort.ConnectorType:
                        {
                            return CompareUtils.MultipleSortCompare(item1, item2,
                                new Func<ConnectionItem, ConnectionItem, int>(CountConnectorTypeDiff),
                                new Func<ConnectionItem, ConnectionItem, int>(CountConnectorNameDiff));
                        }

                    default:
                        return 0;
                }
            }

            /// <summary>
            /// Subtracts item1's count from item2's, so connections used in more steps sort first:
            /// 3 steps for item1 and 1 for item2 gives 1 - 3 = -2, placing item1 ahead. Each call
            /// recounts steps across all workflows.
            /// </summary>
            private int CountUsageInStepsDiff(ConnectionItem item1, ConnectionItem item2)
            {
                return GetRunStepsLinksCount(item2.Connection.Id) - GetRunStepsLinksCount(item1.Connection.Id);
            }

            /// <summary>
            /// Culture-sensitive, case-sensitive comparison of the display type, which is the
            /// connector's configured name or, when the connector is not in local configuration,
            /// the raw ConnectorId.
            /// </summary>
            private int CountConnectorTypeDiff(ConnectionItem item1, ConnectionItem item2)
            {
                return String.Compare(item1.ConnectorType, item2.ConnectorType);
            }

            /// <summary>
            /// Ordinal comparison that ignores case, so "beta" and "Beta" compare equal.
            /// </summary>
            private int CountConnectorNameDiff(ConnectionItem item1, ConnectionItem item2)
            {
                return String.Compare(item1.Connection.Name, item2.Connection.Name, StringComparison.OrdinalIgnoreCase);
            }


            #endregion

        }

        #region Private constants and fields

        private static Logger _log = LogManager.GetCurrentClassLogger();

        private PropertyObserver<ConfigurationManagers.ConnectionsManager> _connectionsObserver;

        // comparer for connection items
        private ConnectionItemsComparer _connectionComparer;

        // view for current connection items
        private ListCollectionView _view;

        #endregion

        #region Public accessors

        /// <summary>
        /// Created once in the constructor and only mutated after that. This keeps the default view
        /// taken in InitializeSortAndFilter on the same instance. Assigning a new list through the
        /// setter would leave _view on the old one.
        /// </summary>
        private IList<ConnectionItem> _currentConnectionItems;

        public IList<ConnectionItem> CurrentConnectionItems
        {
            get 
            {
                return _currentConnectionItems;
            }
            set
            {
                _currentConnectionItems = value;
                Notify("CurrentConnectionItems");
            }
        }

        /// <summary>
        /// Counts every item in the underlying list, including those the filter hides;
        /// DoFilterAndSort re-notifies it.
        /// </summary>
        public bool CurrentItemsIsEmpty
        {
            get { return _currentConnectionItems.Count == 0; }
        }

        /// <summary>
        /// Setting the sort saves the choice to user settings, switches the criterion on the
        /// existing comparer, then refreshes the view. Both accessors need _connectionComparer,
        /// which exists only once InitializeSortAndFilter has found a ListCollectionView.
        /// </summary>
        public ConnectionsSort ItemsSort
        {
            get
            {
                return _connectionComparer._currentSort;
            }
            set
            {
                UserSettingsManager.SetSetting_ConnectionsSort(value);

                _connectionComparer._currentSort = value;
                DoFilterAndSort();
            }
        }

        private TextFilterControlViewModel _textFilterData;

        /// <summary>
        /// View model for text filter control.
        /// </summary>
        public TextFilterControlViewModel TextFilterData
        {
            get
            {
                return _textFilterData;
            }
            set
            {
                _textFilterData = value;
                Notify("TextFilterData");
            }
        }

        private ICommand _addConnectionCommand;

        /// <summary>
        /// Opens Add Connection Wizard.
        /// </summary>
        public ICommand AddConnectionCommand
        {
            get
            {
                if (_addConnectionCommand == null)
                    _addConnectionCommand = new DelegateCommand<object>((o) => AddConnection());

                return _addConnectionCommand;
            }
        }

        private ICommand _deleteConnectionCommand;

        /// <summary>
        /// Deletes selected connection.
        /// </summary>
        public ICommand DeleteConnectionCommand
        {
            get
            {
                // The command parameter is the ConnectionItem to delete; DeleteConnectionItem
                // decides whether deletion is allowed.
                if (_deleteConnectionCommand == null)
                    _deleteConnectionCommand = new DelegateCommand<ConnectionItem>(DeleteConnectionItem);

                return _deleteConnectionCommand;
            }
        }
        #endregion

        #region Constructor

        public ConnectionsTabViewModel()
        {
            _currentConnectionItems = new List<ConnectionItem>();

            _connectionsObserver = new PropertyObserver<ConfigurationManagers.ConnectionsManager>(LocalConfiguration.Connections).
                RegisterHandler("Changed", c => { FillConnectionItems(); });

            // Fills the list before any view exists, so this first DoFilterAndSort only logs. The
            // view is taken afterwards over the already populated list and refreshed by the next
            // DoFilterAndSort.
            FillConnectionItems();

            InitializeSortAndFilter();
            DoFilterAndSort();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Refresh re-runs FilterItem on every item and re-sorts with the custom comparer. It is
        /// needed because the backing List raises no change notifications, so without it the view
        /// would not see the Clear and Add calls.
        /// </summary>
        private void DoFilterAndSort()
        {
            if (_view != null)
            {
                _view.Refresh();
            }
            else
            {
                _log.Debug("View is null! Default view is {0}",
                    CollectionViewSource.GetDefaultView(CurrentConnectionItems) == null ?
                    "null" : CollectionViewSource.GetDefaultView(CurrentConnectionItems).GetHashCode().ToString());
            }

            Notify("CurrentItemsIsEmpty");
        }

        private void InitializeSortAndFilter()
        {
            // The cast yields null if the default view is of another type; in that case no
            // comparer, filter or TextFilterData is set up.
            _view = CollectionViewSource.GetDefaultView(CurrentConnectionItems) as ListCollectionView;

            if (_view != null)
            {
                // initialize sort
                ConnectionsSort sortOption = UserSettingsManager.GetSetting_ConnectionsSort();

                _connectionComparer = new ConnectionItemsComparer(sortOption);
                _view.CustomSort = _connectionComparer; // using business logic comparer for sorting

                // prepare filter
                TextFilterData = new TextFilterControlViewModel();
                // A change of filter text refreshes the view, and during the refresh the view asks
                // FilterItem about each item.
                TextFilterData.FilterEvent += FilterItems;
                _view.Filter += FilterItem;

                _log.Debug("Filter added; view address is {0}", _view.GetHashCode());
            }
            else
            {
                _log.Debug("View is null! items.count={0}", CurrentConnectionItems.Count);
            }
        }

        private void FillConnectionItems()
        {
            // Cleared and refilled in place rather than replaced, keeping _view attached to this
            // list; each new ConnectionItem looks up its connector configuration.
            CurrentConnectionItems.Clear();

            foreach (Connection c in LocalConfiguration.Connections)
            {
                CurrentConnectionItems.Add(new ConnectionItem(c));
            }

            DoFilterAndSort();
        }

        private void FilterItems(string newFilterText)
        {
            DoFilterAndSort();
        }

        /// <summary>
        /// Checks whether the items matches current text filtering.
        /// </summary>
        /// <param name="itemObj"></param>
        private bool FilterItem(object itemObj)
        {
            // Anything that is not a ConnectionItem is hidden, and an empty filter shows every
            // item. Otherwise the name must contain the filter text ignoring case, so "sql" keeps
            // "MySQL Prod".
            bool result = false;
            ConnectionItem item = itemObj as ConnectionItem;

            // filter by text string
            if (item != null)
                result = String.IsNullOrEmpty(_textFilterData.FilterText) ||
                    item.Connection.Name.IndexOf(_textFilterData.FilterText, StringComparison.OrdinalIgnoreCase) >= 0;

            return result;
        }

        /// <summary>
        /// Only stores the connection in the connections manager; this tab's list changes only
        /// through the manager's Changed handler, which rebuilds it.
        /// </summary>
        public void AddConnection(Connection connection)
        {
            LocalConfiguration.Connections.SetItemData(connection, true);


        }

        public void DeleteConnection(Connection connection)
        {
            ConnectionItem item = CurrentConnectionItems.Where(i => i.Connection.Id.Equals(connection.Id)).FirstOrDefault();

            DeleteConnection(item);
        }

        private void DeleteConnection(ConnectionItem item)
        {
            LocalConfiguration.Connections.DeleteItem(item.Connection, true);
            _log.Info("Connection removed successfully");
        }

        private void AddConnection()
        {
            // The data context is disposed when ShowWizardDialog returns; the callback adds
            // data.Connection only when the wizard ends with OK.
            using (CreateConnectionDataContext data = new CreateConnectionDataContext())
            {
                NavigationWizard.ShowWizardDialog(new AddConnectionPage(), data, "Add Connection", isOk =>
                {
                    if (isOk)
                    {
                        AddConnection(data.Connection);
                    }
                });
            }
        }

        private static bool HasRunStepsLinks(Guid connectionId)
        {
            return GetRunStepsLinksCount(connectionId) > 0;
        }

        /// <summary>
        /// Counts steps in all workflows whose source or target is this connection, and a step
        /// using it on both sides counts once. A connection that is the source of two steps and the
        /// target of one gives 3.
        /// </summary>
        public static int GetRunStepsLinksCount(Guid connectionId)
        {
            return LocalConfiguration.Workflows.SelectMany(w => w.Steps)
                                        .Count(s => s.SourceConnectionId == connectionId
                                                    || s.TargetConnectionId == connectionId);
        }

        private bool HasMappingRulesLinks(Guid connectionId)
        {
            return LocalConfiguration.GetLinkedConnectionsPairs().Any(
                pair => pair.Connection1Id == connectionId || pair.Connection2Id == connectionId);
        }


        private void DeleteConnectionItem(ConnectionItem item)
        {
            // The checks run in a fixed order: workflow steps first, then mapping pairs, and only
            // then the confirmation. Either kind of link stops the deletion with a message and a
            // log entry.
            if (HasRunStepsLinks(item.Connection.Id))
            {
                QCMessageBox.Show("Delete these synchronization steps first, and then delete the connection.",
                    "Cannot delete this connection because it has some synchronization steps configured");
                _log.Info("Cannot delete this connection because it has some synchronization steps configured");
                return;
            }
            if (HasMappingRulesLinks(item.Connection.Id))
            {
                QCMessageBox.Show("Delete these mapping pairs first, and then delete the connection.",
                    "Cannot delete this connection because it has some mapping pairs configured");
                _log.Info("Cannot delete this connection because it has some mapping pairs configured");
                return;
            }

            // prompt before deleting user connection
            bool? isDeleteItem = QCMessageBox.Show("Are you sure that you want to delete this connection?", "Delete this connection?", InformationWindowType.YesNo);

            // A null dialog result counts as No.
            if ((isDeleteItem ?? false))
            {
                DeleteConnection(item);
            }
        }

        #endregion

    }
}
