using Torritix.QuickConnect.UI.Tabs.WorkflowsTab.ViewModels;

namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab
{
    public partial class EMailNotificationAddDialog
    {
        /// <summary>
        /// The alert's checks are the view model's.
        /// </summary>
        public override bool Validate()
        {
            var vm = DataContext as EmailNotificationAddDialogViewModel;
            return vm != null && vm.Validate();
        }
    }
}
