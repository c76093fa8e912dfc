/*
 * Describes the Mapping History entry of the sync history tab: a fixed header, automation id,
 * description and icon for display, and a command that opens the mapping history page. Clicking
 * the header runs HeaderClick, which builds a fresh view model and page and hands the page to the
 * navigation host.
 */
using System.Windows.Input;
using System.Windows.Media;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;

namespace Torritix.QuickConnect.UI.Tabs.SyncHistoryTab.ViewModels
{
    /// <summary>
    /// Class implements Viewmodel for Sync History headers
    /// </summary>
    internal class MappingRunsHistoryPageItemViewModel : ISyncHistoryItemViewModel
    {
        private ICommand _headerClickCommand;

        public string HeaderLinkAutomationId
        {
            get { return "lnkMappingRuns"; }
        }

        public string Header
        {
            get { return "Mapping History"; }
        }

        public string Description
        {
            get { return "View a list of completed map and unmap operations. For each operation you can view the details of objects that were mapped or unmapped in that operation."; }
        }

        public ImageSource Icon
        {
            // The icon is looked up on every read and is null when the resource is missing or is
            // not an ImageSource.
            get { return System.Windows.Application.Current.TryFindResource("listIcon_RunsMapping") as ImageSource; }
        }

        public ICommand HeaderClickCommand
        {
            get
            {
                // The command is created once and cached, so every binding gets the same command
                // instance.
                if (_headerClickCommand == null)
                {
                    _headerClickCommand = new DelegateCommand<object>(o => HeaderClick());
                }
                return _headerClickCommand;
            }
        }

        /// <summary>
        /// Opens MappingRunsHistoryPage.
        /// </summary>
        public void HeaderClick()
        {
            // A new view model is built on each click, so the page opens with its default filters
            // rather than those of an earlier visit.
            var vm = new MappingRunsHistoryPageViewModel();
            var page = new MappingRunsHistoryPage { DataContext = vm };
            NavigationHost.GotoPage(page);
        }
    }
}
