using Torritix.QuickConnect.UI.UICommon.Wizard;

namespace Torritix.QuickConnect.UI.Tabs.HomeTab
{
    /// <summary>
    /// Interaction logic for HomeTab.xaml
    /// </summary>
    public partial class HomeTab : NavigationPage
    {
        public HomeTab()
        {
            // Loads the markup; the page has no code-behind logic.
            InitializeComponent();
        }
    }
}
