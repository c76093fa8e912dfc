/*
 * Describes the Search entry of the sync history tab, which leads to querying completed provision,
 * deprovision, update and password sync operations. It exposes a fixed header, automation id,
 * description and icon, and a lazily created command whose execution calls HeaderClick.
 * HeaderClick creates a new query view model and page on each call and hands the page to the
 * navigation host, so no connection or filter choice carries over between visits.
 */
using System.Windows.Input;
using System.Windows.Media;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;

namespace Torritix.QuickConnect.UI.Tabs.SyncHistoryTab.ViewModels
{
    /// <summary>
    /// Class implements Viewmodel for Sync History headers
    /// </summary>
    internal class QuerySyncHistoryPageItemViewModel : ISyncHistoryItemViewModel
    {
        private ICommand _headerClickCommand;

        public string HeaderLinkAutomationId
        {
            get { return "lnkQuerySyncHistory"; }
        }

        public string Header
        {
            get { return "Search"; }
        }

        public string Description
        {
            get { return "Search for completed provision, deprovision, update, and sync passwords operations and view their details."; }
        }

        public ImageSource Icon
        {
            get { return System.Windows.Application.Current.TryFindResource("listIcon_RunsChangehistory") as ImageSource; }
        }

        public ICommand HeaderClickCommand
        {
            get
            {
                if (_headerClickCommand == null)
                {
                    _headerClickCommand = new DelegateCommand<object>(o => HeaderClick());
                }
                return _headerClickCommand;
            }
        }

        public void HeaderClick()
        {
            var vm = new QuerySyncHistoryPageViewModel();
            var page = new QuerySyncHistoryPage { DataContext = vm };
            NavigationHost.GotoPage(page);
        }
    }
}
