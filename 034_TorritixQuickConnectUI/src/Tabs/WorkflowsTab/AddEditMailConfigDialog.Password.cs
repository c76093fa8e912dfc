using System.Windows;
using Torritix.QuickConnect.UI.Tabs.WorkflowsTab.ViewModels;

namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab
{
    public partial class AddEditMailConfigDialog
    {
        /// <summary>
        /// A password box cannot be bound, so each change is handed to the view model.
        /// </summary>
        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as AddEditMailConfigDialogViewModel;
            if (vm != null)
            {
                vm.UserPassword = passwordBox.Password;
            }
        }
    }
}
