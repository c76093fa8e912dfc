using System.Windows.Controls;

namespace Torritix.QuickConnect.UI.Tabs.HomeTab.Views
{
    /// <summary>
    /// Interaction logic for TestTaskView.xaml
    /// </summary>
    public partial class TestTaskView : UserControl
    {
        public TestTaskView()
        {
            // Loads the markup; this view has no code-behind logic.
            InitializeComponent();
        }
    }
}
