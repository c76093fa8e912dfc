/*
 * A task entry with the fixed name "Test Task" that always reports itself active and has no
 * command.
 */
namespace Torritix.QuickConnect.UI.Tabs.HomeTab.ViewModels
{
    internal class TestTaskViewModel : IMyTaskViewModel
    {
        public string Name
        {
            get { return "Test Task"; }
        }

        public bool IsActive
        {
            get { return true; }
        }
    }
}
