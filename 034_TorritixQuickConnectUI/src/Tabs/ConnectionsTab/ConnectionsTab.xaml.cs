/*
 * Code-behind for the connections tab navigation page; its constructor only calls
 * InitializeComponent to build the content declared in XAML.
 */
using System.Windows.Controls;
using Torritix.QuickConnect.UI.UICommon.Wizard;
using Torritix.QuickConnect.UI.DataContexts;
using System.Windows;
using Torritix.QuickConnect.UI.Tabs.ConnectionsTab.ViewModels;

namespace Torritix.QuickConnect.UI.Tabs.ConnectionsTab
{
    /// <summary>
    /// Interaction logic for ConnectionsTab.xaml
    /// </summary>
    public partial class ConnectionsTab : NavigationPage
    {
        public ConnectionsTab()
        {
            InitializeComponent();
        }
    }
}
