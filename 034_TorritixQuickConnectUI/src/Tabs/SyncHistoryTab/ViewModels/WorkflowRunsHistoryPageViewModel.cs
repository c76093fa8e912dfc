/*
 * Drives the workflow-runs history page from a date-range filter, which starts at the last week,
 * and a search list. The item provider is given this view model as its channel creator.
 * CreateChannel merges the current date range with the search list's name and service filters into
 * one query filter and asks the history reader for a channel id. Any change to the date range
 * starts a new search, and BackCommand returns to the previous page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.UI.UICommon.CommonControls;
using Torritix.QuickConnect.UI.UICommon.CommonControls.ViewModels;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using NLog;

namespace Torritix.QuickConnect.UI.Tabs.SyncHistoryTab.ViewModels
{
    public class WorkflowRunsHistoryPageViewModel : ViewModelBase, ISearchListChannelCreator
    {
        #region Members

        static Logger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Raises change notification so the view picks up the list assigned in the constructor.
        /// </summary>
        public SearchList SearchList
        {
            get { return _searchList; }
            set { _searchList = value; Notify("SearchList"); }
        }

        public DateTimeIntervalControlViewModel FilterByDateViewModel
        {
            get { return _filterByDateViewModel; }
        }

        /// <summary>
        /// DateFrom and DateTo are read again on each CreateChannel call, so every new channel uses
        /// the range shown at that moment.
        /// </summary>
        private DateTimeIntervalControlViewModel _filterByDateViewModel =
            new DateTimeIntervalControlViewModel(true, DateTimeIntervalType.LastWeek);

        private ICommand _backCommand;
        private SearchList _searchList;
        #endregion

        #region Commands
        public ICommand BackCommand
        {
            get
            {
                if (_backCommand == null)
                {
                    // Created on first read and cached; navigation is handed wholly to
                    // NavigationHost.
                    _backCommand = new DelegateCommand<object>(o => NavigationHost.GoBack());
                }
                return _backCommand;
            }
        }

        #endregion

        #region Constructors
        public WorkflowRunsHistoryPageViewModel()
        {
            // Subscribed before SearchList is assigned; StartSearch's null check covers a date
            // change raised before the list exists.
            _filterByDateViewModel.DateTimeChanged += vm => StartSearch();


            //Create _searchList to the Run history page
            IList<QcPropertyDescriptor> propertyDescriptors = PropertyDescriptorsFactory.CreateWorkflowHistoryPropertyDescriptors();
            // Passing this makes the view model the provider's channel creator, which links the
            // search list to CreateChannel.
            var syncHistoryItemProvider = new WorkflowHistoryItemProvider(this);

            var dialogFactory = new RunHistoryByWorkflowDialogFactory(LocalConfiguration.SyncHistory);
            SearchList = new WorkflowHistorySearchList(propertyDescriptors,
                                                syncHistoryItemProvider,
                                                dialogFactory);
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Returns the channel id from the reader. Filters other than the two property names below
        /// are ignored, and if a name appears twice the later value wins.
        /// </summary>
        public Guid CreateChannel(IQcSyncHistory syncHistoryReader, PropertyFilter[] searchListFilters)
        {
            var wfHistoryFilter = new WorkflowSyncHistoryQueryFilter
                                      {
                                          FromDate = _filterByDateViewModel.DateFrom,
                                          ToDate = _filterByDateViewModel.DateTo
                                      };

            foreach (var propertyFilter in searchListFilters)
            {
                // Names are matched exactly as strings. Trim removes only leading and trailing
                // '%', so "%Pay%roll%" becomes "Pay%roll".
                if (propertyFilter.PropertyDescriptor.PropertyName == "Workflow name")
                    wfHistoryFilter.WorkflowNameFilter = propertyFilter.FilterValue.Trim("%".ToCharArray());
                if (propertyFilter.PropertyDescriptor.PropertyName == "Quick Connect Service")
                    wfHistoryFilter.ServiceNameFilter = propertyFilter.FilterValue.Trim("%".ToCharArray());
            }
            return syncHistoryReader.CreateFinishedWorkflowRunsChannelByFilter(wfHistoryFilter);
        }
        #endregion

        #region Private methods
        private void StartSearch()
        {
            if (SearchList != null) SearchList.StartSearch();
        }

        #endregion


    }
}
