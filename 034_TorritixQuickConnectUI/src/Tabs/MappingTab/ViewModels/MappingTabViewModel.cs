/*
 * Maintains one group per connection, keyed by connection Id, each holding the mapping pairs in
 * which that connection takes part, and shows them through the WPF default collection view with a
 * user-chosen sort and a text filter. The constructor fills the groups, attaches the sort and
 * filter to the view, then refreshes it. A Changed notice from the linked-pairs manager rebuilds
 * every group, while a Changed notice from the connections manager only adds groups for new
 * connections and drops groups for removed ones. Each linked object-type pair is added to the
 * groups of both its connections, with that group's connection on the left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.ConfigurationManagers;
using Torritix.QuickConnect.UI.Utils;
using System.Windows;
using System.Windows.Input;
using Torritix.QuickConnect.Common.Configuration2;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.Common.Collections;
using Torritix.QuickConnect.UI.DataContexts;
using Torritix.QuickConnect.UI.BasicControls.ViewModels;
using Torritix.QuickConnect.UI.Tabs.ConnectionsTab.ViewModels;
using System.Windows.Data;
using System.Diagnostics;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using Torritix.QuickConnect.UI.Enums;
using NLog;

namespace Torritix.QuickConnect.UI.Tabs.MappingTab.ViewModels
{
    public class MappingTabViewModel : ViewModelBase
    {
        /// <summary>
        /// Serves as the view's CustomSort; changing _currentSort takes effect only after the view
        /// is refreshed, which ItemsSort does.
        /// </summary>
        public class MappingItemsComparer : System.Collections.IComparer
        {
            public MappingsSort _currentSort;
            public MappingItemsComparer(MappingsSort initialSort)
            {
                _currentSort = initialSort;
            }

            public int Compare(object x, object y)
            {
                // Items of any other type become null here and are passed as such to
                // MultipleSortCompare.
                var xConn = x as MappingPairsByConnectionPageViewModel;
                var yConn = y as MappingPairsByConnectionPageViewModel;
                switch (_currentSort)
                {
                    case MappingsSort.ConnectionName: return CompareUtils.MultipleSortCompare(xConn, yConn,
                        new Func<MappingPairsByConnectionPageViewModel, MappingPairsByConnectionPageViewModel, int>[]
                        {
                             CountConnectorNameDiff
                        });
                    case MappingsSort.ConnectorType: return CompareUtils.MultipleSortCompare(xConn, yConn,
                        new Func<MappingPairsByConnectionPageViewModel, MappingPairsByConnectionPageViewModel, int>[]
                        {
                             CountConnectorTypeDiff
                        });
                    case MappingsSort.UsageInSteps: return CompareUtils.MultipleSortCompare(xConn, yConn,
                        new Func<MappingPairsByConnectionPageViewModel, MappingPairsByConnectionPageViewModel, int>[]
                        {
                             CountUsageInStepsDiff
                        });
                    // An unknown sort value makes every pair compare equal.
                    default: return 0;
                }
            }
            private int CountUsageInStepsDiff(MappingPairsByConnectionPageViewModel item1, MappingPairsByConnectionPageViewModel item2)
            {
                // Subtracts item1's count from item2's, so connections used in more run steps come
                // first: counts 5 and 2 give 2 - 5 = -3, placing item1 ahead.
                return ConnectionsTabViewModel.GetRunStepsLinksCount(item2.MappingsByConnection.ConnectionId) - ConnectionsTabViewModel.GetRunStepsLinksCount(item1.MappingsByConnection.ConnectionId);
            }
            private int CountConnectorTypeDiff(MappingPairsByConnectionPageViewModel item1, MappingPairsByConnectionPageViewModel item2)
            {
                string left = LocalConfiguration.Connections[item1.MappingsByConnection.ConnectionId].ConnectorId;
                string right = LocalConfiguration.Connections[item2.MappingsByConnection.ConnectionId].ConnectorId;
                // Orders by connector Id with a culture-sensitive, case-sensitive comparison.
                return string.Compare(left, right);
            }
            private int CountConnectorNameDiff(MappingPairsByConnectionPageViewModel item1, MappingPairsByConnectionPageViewModel item2)
            {
                // Ordinal, case-insensitive, so "crm" and "CRM" tie.
                return string.Compare(item1.MappingsByConnection.ConnectionName, item2.MappingsByConnection.ConnectionName, StringComparison.OrdinalIgnoreCase);
            }
        }

        #region Privates
        private static NLog.Logger _log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Held in fields for the life of the view model; their handlers keep the groups in step
        /// with the two managers.
        /// </summary>
        private PropertyObserver<ConnectionsManager> _connectionsObserver;
        private PropertyObserver<LinkedPairsManager> _linkedPairsObserver;

        /// <summary>
        /// The key selector makes the connection Id the key, so Contains, TryGetValue, the indexer
        /// and Remove all work by connection Id and each connection has at most one group.
        /// </summary>
        SimpleKeyedCollection<Guid, MappingPairsByConnectionPageViewModel> _currentMappingItems = new SimpleKeyedCollection<Guid, MappingPairsByConnectionPageViewModel>(pair => pair.MappingsByConnection.ConnectionId);
        public SimpleKeyedCollection<Guid, MappingPairsByConnectionPageViewModel> CurrentMappingItems
        {
            get { return _currentMappingItems; }
            // Sort and filter stay attached to the view obtained for the collection present at
            // construction time.
            set { _currentMappingItems = value; Notify("CurrentMappingItems"); }
        }
        public bool CurrentItemsIsEmpty
        {
            get
            {
                // Counts the underlying collection, not the filtered view, so a filter that hides
                // every group still reports false.
                return _currentMappingItems.Count == 0;
            }
        }

        private TextFilterControlViewModel _textFilterData;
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
        private ListCollectionView _view;
        private MappingItemsComparer _mappingComparer;
        public MappingsSort ItemsSort
        {
            // The comparer exists only after InitializeSortAndFilter has obtained a view.
            get { return _mappingComparer._currentSort; }
            set
            {
                // Stores the choice in user settings first, then switches the comparer and
                // refreshes so the new order shows at once.
                UserSettingsManager.SetSetting_MappingsSort(value);
                _mappingComparer._currentSort = value;
                DoFilterAndSort();
            }
        }
        #endregion

        #region Commands
        private ICommand _viewMappingsCommand;
        public ICommand ViewMappingsCommand
        {
            get
            {
                // Created on first use and reused; its parameter is the group the user chose.
                if (_viewMappingsCommand == null)
                    _viewMappingsCommand = new DelegateCommand<MappingPairsByConnectionPageViewModel>(
                        ViewMappings);

                return _viewMappingsCommand;
            }
        }
        #endregion
        public MappingTabViewModel()
        {
            // The items must exist before the default view is taken and given its sort and filter,
            // and the final refresh applies both.
            InitialFillItems();
            InitializeSortAndFilter();
            DoFilterAndSort();
        }


        private void DoFilterAndSort()
        {
            // Refresh re-runs FilterItem on every group and re-sorts with the comparer; with no
            // view it only logs.
            if (_view != null)
                _view.Refresh();
            else
                _log.Debug("View is null! Default view is {0}", System.Windows.Data.CollectionViewSource.GetDefaultView(CurrentMappingItems) == null ? "null" : System.Windows.Data.CollectionViewSource.GetDefaultView(CurrentMappingItems).GetHashCode().ToString());

            // Raised on every refresh because CurrentItemsIsEmpty is computed rather than stored.
            Notify("CurrentItemsIsEmpty");
        }

        private void InitializeSortAndFilter()
        {
            // The cast yields null if the default view is not a ListCollectionView, in which case
            // no sort, filter or TextFilterData is set up.
            _view = System.Windows.Data.CollectionViewSource.GetDefaultView(CurrentMappingItems) as ListCollectionView;
            if (_view != null)
            {
                var initialSort = UserSettingsManager.GetSetting_MappingsSort();
                _mappingComparer = new MappingItemsComparer(initialSort);
                _view.CustomSort = _mappingComparer;

                // TextFilterData is created only here, and FilterItem reads it, so the filter is
                // attached only after it exists.
                TextFilterData = new TextFilterControlViewModel();
                TextFilterData.FilterEvent += FilterItems;
                _view.Filter += FilterItem;
                _log.Debug("Filter added; view address is {0}", _view.GetHashCode());
            }
            else
            {
                _log.Debug("View is null! items.count={0}", CurrentMappingItems.Count);
            }
        }

        #region Events handlers

        public void ViewMappings(MappingPairsByConnectionPageViewModel item)
        {
            // The chosen group becomes the DataContext of a new page, which the navigation host
            // then shows.
            var mappingsPage = new MappingPairsByConnectionPage
            {
                DataContext = item
            };
            NavigationHost.GotoPage(mappingsPage);
        }

        private bool FilterItem(object itemObj)
        {
            bool result = false;
            var item = itemObj as MappingPairsByConnectionPageViewModel;

            if (item != null)
            {
                // An empty filter keeps every group; otherwise the connection name must contain
                // the text, ignoring case, so "sales" keeps "Sales CRM".
                result = (string.IsNullOrEmpty(_textFilterData.FilterText) ||
                    (item.MappingsByConnection.ConnectionName.IndexOf(_textFilterData.FilterText, StringComparison.OrdinalIgnoreCase) >= 0));
            }
            // Objects that are not groups are always hidden.
            return result;
        }

        #endregion

        #region Cleaning and initialization
        private void InitialFillItems()
        {
            // Connection changes run only the incremental fix; link changes run the full rebuild.
            _connectionsObserver = new PropertyObserver<ConnectionsManager>(LocalConfiguration.Connections)
                    .RegisterHandler("Changed", c => { FixConnectionItems(); });
            _linkedPairsObserver = new PropertyObserver<LinkedPairsManager>(LocalConfiguration.LinkedPairs)
                .RegisterHandler("Changed", w => { EnumerateMappingPairs(); });

            EnumerateMappingPairs();
        }

        public void FixConnectionItems()
        {
            // Passing no pair only creates a missing group; existing groups and their pairs are
            // left untouched.
            foreach (Connection conn in LocalConfiguration.Connections)
            {
                if (!(_currentMappingItems.Contains(conn.Id)))
                {
                    AddOrUpdatePair(conn, null, null);
                }
            }

            // Remove old items
            {
                // Ids are gathered first because removing from the collection while enumerating it
                // would break the enumeration.
                List<Guid> toRemove = new List<Guid>();
                foreach (MappingPairsByConnectionPageViewModel item in _currentMappingItems)
                {
                    if (!LocalConfiguration.Connections.Contains(item.MappingsByConnection.ConnectionId))
                    {
                        toRemove.Add(item.MappingsByConnection.ConnectionId);
                    }
                }
                foreach (Guid id in toRemove)
                {
                    // Mapping-run callbacks are unhooked before the group leaves the collection.
                    _currentMappingItems[id].DeinitializeMappingRunCallbacks();
                    _currentMappingItems.Remove(id);
                }

                DoFilterAndSort();
            }
        }

        public void EnumerateMappingPairs()
        {
            var pairs = LocalConfiguration.LinkedPairs;
            // Every group's callbacks are unhooked before the collection is cleared, since all of
            // them are rebuilt below.
            foreach (MappingPairsByConnectionPageViewModel item in _currentMappingItems)
                item.DeinitializeMappingRunCallbacks();
            _currentMappingItems.Clear();

            foreach (LinkedConnectionsPair pair in pairs)
            {
                foreach (LinkedObjectTypesPair objectTypesPair in pair.LinkedObjectTypePairs)
                {
                    Connection conn1, conn2;
                    // A pair whose connections are not both present in the configuration is
                    // skipped.
                    if (LocalConfiguration.Connections.TryGetValue(objectTypesPair.Connection1Id, out conn1) &&
                        LocalConfiguration.Connections.TryGetValue(objectTypesPair.Connection2Id, out conn2))
                    {
                        // For a pair linking A and B, A's group gets an entry with A left and B
                        // right, and B's group gets one with B left and A right.
                        AddOrUpdatePair(conn1, conn2, objectTypesPair);
                        AddOrUpdatePair(conn2, conn1, objectTypesPair);
                    }
                }
            }

            // Adds empty groups for connections that have no linked pairs, so every connection is
            // listed.
            foreach (Connection conn in LocalConfiguration.Connections)
            {
                AddOrUpdatePair(conn, null, null);
            }
            DoFilterAndSort();
        }
        /// <summary>
        /// Gets or creates the group for conn1; when a pair is given it finds or creates that
        /// pair's entry in the group and then always gives it a fresh oriented pair, so repeated
        /// calls update an entry in place. conn2 is used only when objectTypesPair is not null.
        /// </summary>
        private void AddOrUpdatePair(Connection conn1, Connection conn2, LinkedObjectTypesPair objectTypesPair)
        {
            MappingPairsByConnectionPageViewModel mappingsByConnection = null;
            if (!_currentMappingItems.TryGetValue(conn1.Id, out mappingsByConnection))
            {
                MappingPairsByConnection item = new MappingPairsByConnection(conn1.Id, conn1.Name, LocalConfiguration.GetIconSourceForConnector(conn1.ConnectorId));
                mappingsByConnection = new MappingPairsByConnectionPageViewModel(item);
                _currentMappingItems.Add(mappingsByConnection);
            }

            if (objectTypesPair != null)
            {
                // Matches by pair Id within this connection's group only, so the two orientations
                // of one pair never collide.
                var pair = mappingsByConnection.MappingsByConnection.MappingPairs.FirstOrDefault(p => p.ObjectTypesPair.Id == (objectTypesPair.Id));
                if (pair == null)
                {
                    pair = new ExtendedMappingPair
                    {
                        LeftConnectionName = conn1.Name,
                        RightConnectionName = conn2.Name,
                        LeftConnectionBigIcon = LocalConfiguration.GetIconSourceForConnector(conn1.ConnectorId),
                        LeftConnectionIcon = LocalConfiguration.GetIconSourceForConnector(conn1.ConnectorId, true),
                        RightConnectionIcon = LocalConfiguration.GetIconSourceForConnector(conn2.ConnectorId, true)
                    };
                    mappingsByConnection.MappingsByConnection.MappingPairs.Add(pair);
                }

                // Runs for both new and existing entries; the setter raises change notices for the
                // bound UI.
                pair.ObjectTypesPair = new OrientedLinkedObjectTypesPair(objectTypesPair, conn1.Id, conn2.Id);
            }
        }
        #endregion

        /// <summary>
        /// The text argument is ignored because FilterItem reads FilterText directly.
        /// </summary>
        private void FilterItems(string newFilterText)
        {
            DoFilterAndSort();
        }
    }
}
