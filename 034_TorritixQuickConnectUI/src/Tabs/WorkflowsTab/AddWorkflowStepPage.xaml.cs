/*
 * Wizard page for adding a workflow step whose code-behind only calls InitializeComponent in its
 * constructor and defines no overrides of its own.
 */
using System.Windows;
using System.Windows.Controls;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.ConfigurationManagers;
using Torritix.QuickConnect.UI.DataContexts;
using Torritix.QuickConnect.UI.UICommon.Wizard;

namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab
{
    /// <summary>
    /// Interaction logic for AddWorkflowStepPage.xaml
    /// </summary>
    public partial class AddWorkflowStepPage : WizardPage
    {
        public AddWorkflowStepPage()
        {
            InitializeComponent();
        }

    }
}
