/*
 * Describes the Workflow History entry of the sync history tab: a fixed header, automation id,
 * description and icon, plus a cached command that runs HeaderClick. HeaderClick creates a new
 * workflow runs history view model and page and hands the page to the navigation host.
 */
using System.Windows.Input;
using System.Windows.Media;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;

namespace Torritix.QuickConnect.UI.Tabs.SyncHistoryTab.ViewModels
{
    /// <summary>
    /// Class implements Viewmodel for Sync History headers
    /// </summary>
    internal class WorkflowRunsHistoryPageItemViewModel : ISyncHistoryItemViewModel
    {
        private ICommand _headerClickCommand;

        public string HeaderLinkAutomationId
        {
            get { return "lnkWorkflowRuns"; }
        }

        public string Header
        {
            get { return "Workflow History"; }
        }

        public string Description
        {
            get { return "View a list of completed workflow runs. For each workflow run you can view the details of operations performed in that run, such as provision, deprovision, and/or update."; }
        }

        public ImageSource Icon
        {
            // The icon is resolved on every read and is null if the resource is absent or is not
            // an ImageSource.
            get { return System.Windows.Application.Current.TryFindResource("listIcon_RunsWorkflow") as ImageSource; }
        }

        public ICommand HeaderClickCommand
        {
            get
            {
                if (_headerClickCommand == null)
                {
                    // The command is built on first read and reused afterwards, so all bindings
                    // share one instance.
                    _headerClickCommand = new DelegateCommand<object>(o => HeaderClick());
                }
                return _headerClickCommand;
            }
        }

        /// <summary>
        /// Opens WorkflowRunsHistoryPage.
        /// </summary>
        public void HeaderClick()
        {
            // A fresh view model is built per click, so each visit starts from a new state.
            var vm = new WorkflowRunsHistoryPageViewModel();
            var page = new WorkflowRunsHistoryPage { DataContext = vm };
            NavigationHost.GotoPage(page);
        }
    }
}
