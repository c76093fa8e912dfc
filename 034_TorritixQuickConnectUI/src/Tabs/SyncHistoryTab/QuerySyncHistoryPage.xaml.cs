/*
 * Code-behind for the query sync history page. It only loads the markup, and the caller sets a
 * view model as its data context.
 */
using System.Windows;
using System.Windows.Controls;
using Torritix.QuickConnect.UI.UICommon.Wizard;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI.Tabs.SyncHistoryTab
{
    /// <summary>
    /// Interaction logic for QuerySyncHistoryPage.xaml
    /// </summary>
    public partial class QuerySyncHistoryPage : NavigationPage
    {
        public QuerySyncHistoryPage()
        {
            InitializeComponent();
        }
    }
}
