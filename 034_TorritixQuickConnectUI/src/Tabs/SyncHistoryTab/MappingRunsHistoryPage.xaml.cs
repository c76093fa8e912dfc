/*
 * Code-behind for the mapping history page. The constructor only loads the page's markup, and
 * whoever creates the page supplies its data context.
 */
using System.Windows;
using System.Windows.Controls;
using Torritix.QuickConnect.UI.RunHistory;
using Torritix.QuickConnect.UI.Tabs.SyncHistoryTab.ViewModels;
using Torritix.QuickConnect.UI.UICommon.Wizard;

namespace Torritix.QuickConnect.UI.Tabs.SyncHistoryTab
{
    /// <summary>
    /// Interaction logic for MappingRunsHistoryPage.xaml
    /// </summary>
    public partial class MappingRunsHistoryPage : NavigationPage
    {
        public MappingRunsHistoryPage()
        {
            InitializeComponent();
        }
    }
}
