/*
 * Navigation page code-behind whose constructor only loads the element tree declared in its
 * markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Torritix.QuickConnect.UI.UICommon.Wizard;

namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab
{
    /// <summary>
    /// Interaction logic for WorkflowPage.xaml
    /// </summary>
    public partial class WorkflowPage : NavigationPage
    {
        public WorkflowPage()
        {
            // Builds the markup's elements; skipping it leaves the page empty.
            InitializeComponent();
            return;
        }
    }
}
