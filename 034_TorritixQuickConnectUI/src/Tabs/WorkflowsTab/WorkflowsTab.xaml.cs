/*
 * Code-behind for the workflows tab navigation page; its constructor only calls
 * InitializeComponent to build the content declared in XAML, and no other members are defined
 * here.
 */
using System.Windows;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.ConfigurationManagers;
using Torritix.QuickConnect.UI.UICommon.Wizard;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UI.DataContexts;
using Torritix.QuickConnect.UI.Tabs.WorkflowsTab;

namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab
{
    /// <summary>
    /// Interaction logic for WorkflowsTab.xaml
    /// </summary>
    public partial class WorkflowsTab : NavigationPage
    {
        public WorkflowsTab()
        {
            InitializeComponent();
        }
    }
}
