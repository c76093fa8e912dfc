using Torritix.QuickConnect.UI.UICommon.Wizard;

namespace Torritix.QuickConnect.UI.Tabs.PasswordSyncTab
{
    public partial class PasswordSyncTab : NavigationPage
    {
        public PasswordSyncTab()
        {
            InitializeComponent();
        }
    }
}
