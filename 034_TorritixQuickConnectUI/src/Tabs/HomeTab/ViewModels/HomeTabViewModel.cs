/*
 * The home tab's root view model; it builds its task list once, at construction, and exposes it
 * with a private setter.
 */
namespace Torritix.QuickConnect.UI.Tabs.HomeTab.ViewModels
{
    internal class HomeTabViewModel
    {
        public MyTasksViewModel MyTasksViewModel { get; private set; }

        public HomeTabViewModel() 
        {
            MyTasksViewModel = new MyTasksViewModel();
        }
    }
}
