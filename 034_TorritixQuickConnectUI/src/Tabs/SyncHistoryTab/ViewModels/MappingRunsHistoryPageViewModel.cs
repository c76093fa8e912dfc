/*
 * Drives the mapping history page: a date-range filter that defaults to the last week, and a
 * search list of finished map and unmap runs. The search list is built in the constructor, with
 * this view model handed to its item provider. CreateChannel, the ISearchListChannelCreator part,
 * merges the date range with the search list's column filters into one mapping query filter and
 * asks the sync history reader for a channel. Any change to the dates restarts the search.
 */
using System;
using System.Windows.Input;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.DataContexts;
using Torritix.QuickConnect.UI.UICommon.CommonControls.ViewModels;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.UnifiedConnectorModel;
using System.Windows;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using NLog;

namespace Torritix.QuickConnect.UI.Tabs.SyncHistoryTab.ViewModels
{
    /// <summary>
    /// Class implements DataContext for MappingRunsHistoryPage.
    /// </summary>
    public class MappingRunsHistoryPageViewModel : ViewModelBase, ISearchListChannelCreator
    {
        private static Logger _log = LogManager.GetCurrentClassLogger();

        DateTimeIntervalControlViewModel _filterByDateViewModel = new DateTimeIntervalControlViewModel(true, DateTimeIntervalType.LastWeek);
        private ICommand _backCommand;
        private SearchList _searchList = null;

        /// <summary>
        /// Class constructor.
        /// </summary>
        public MappingRunsHistoryPageViewModel()
        {
            // This handler is subscribed before the search list exists; StartSearch checks for
            // null, so a date change that arrives early does nothing.
            _filterByDateViewModel.DateTimeChanged += vm => StartSearch();

            var properties = PropertyDescriptorsFactory.CreateMappingHistoryPropertyDescriptors();
            // The item provider receives this view model, which implements
            // ISearchListChannelCreator and so supplies CreateChannel.
            var itemProvider = new MappingHistoryItemProvider(this);
            var dialogFactory = new RunHistoryByMappingDialogFactory(LocalConfiguration.SyncHistory);

            // Setting the property rather than the field raises the change notice for bindings.
            this.SearchList = new MappingHistorySearchList(properties, itemProvider, dialogFactory);
        }

        /// <summary>
        /// Gets BackCommand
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
        /// Gets FilterByDateViewModel
        /// </summary>
        public DateTimeIntervalControlViewModel FilterByDateViewModel
        {
            get { return _filterByDateViewModel; }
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
        public Guid CreateChannel(IQcSyncHistory syncHistoryReader, PropertyFilter[] searchListFilters)
        {
            // The date range always applies, and the column filters below only add to it.
            var filter = new MappingSyncHistoryQueryFilter {
                FromDate = _filterByDateViewModel.DateFrom,
                ToDate = _filterByDateViewModel.DateTo
            };

            foreach (var searchListFilter in searchListFilters)
            {
                // Filters are matched by property name, and names with no case here are ignored. A
                // leading space marks the second side of a pair, so "Connection name:" fills
                // Connection1 and " Connection name:" fills Connection2; the object type names
                // work the same way.
                switch (searchListFilter.PropertyDescriptor.PropertyName)
                {
                    case "Operation":
                        // Percent signs are trimmed from both ends only; for example, "%Unmap%"
                        // becomes "Unmap".
                        filter.MappingType = searchListFilter.FilterValue.Trim("%".ToCharArray());
                        break;
                    case "Connection name:":
                        filter.Connection1 = searchListFilter.FilterValue;
                        break;
                    case " Connection name:":
                        filter.Connection2 = searchListFilter.FilterValue;
                        break;
                    case "Object type:":
                        filter.ObjectType1 = searchListFilter.FilterValue;
                        break;
                    case " Object type:":
                        filter.ObjectType2 = searchListFilter.FilterValue;
                        break;
                    case "Quick Connect Service":
                        filter.ServiceNameFilter = searchListFilter.FilterValue;
                        break;
                }
            }

            return syncHistoryReader.CreateFinishedMappingRunsChannelByFilter(filter);
        }

        private void StartSearch()
        {
            // Date changes can arrive while no search list is set.
            if(this.SearchList == null)
                return;

            this.SearchList.StartSearch();
        }

        private void ViewDetailedRun(IMappingSyncHistoryRun run)
        {
            var vm = new RunCountersPageViewModel(run);
            var page = new RunCountersPage { DataContext = vm, Header = run.RunName };
            NavigationHost.GotoPage(page);
        }

    }
}
