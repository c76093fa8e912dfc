using System.Windows.Controls;

namespace Torritix.QuickConnect.UI.Tabs.HomeTab.Views
{
    /// <summary>
    /// Interaction logic for MyTasksView.xaml
    /// </summary>
    public partial class MyTasksView : UserControl
    {
        public MyTasksView()
        {
            // Loads the markup; this view has no code-behind logic.
            InitializeComponent();
        }
    }
}
