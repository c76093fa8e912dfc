/*
 * Code-behind for the run counters page. The constructor only loads the markup, and the creator of
 * the page assigns the data context and the header text.
 */
using System.Windows;
using System.Windows.Controls;
using Torritix.QuickConnect.UI.RunHistory;
using Torritix.QuickConnect.UI.Tabs.SyncHistoryTab.ViewModels;
using Torritix.QuickConnect.UI.UICommon.Wizard;

namespace Torritix.QuickConnect.UI.Tabs.SyncHistoryTab
{
    /// <summary>
    /// Interaction logic for RunCountersPage.xaml
    /// </summary>
    public partial class RunCountersPage : NavigationPage
    {
        public RunCountersPage()
        {
            InitializeComponent();
        }
    }
}
