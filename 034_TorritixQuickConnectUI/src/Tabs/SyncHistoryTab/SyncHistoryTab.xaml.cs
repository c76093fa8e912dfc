using Torritix.QuickConnect.UI.UICommon.Wizard;

namespace Torritix.QuickConnect.UI.Tabs.SyncHistoryTab
{
    public partial class SyncHistoryTab : NavigationPage
    {
        public SyncHistoryTab()
        {
            InitializeComponent();
        }
    }
}
