/*
 * Wizard page in the provisioning step flow whose Validate override returns what
 * ValidateStepMappingPair reports on the WorkflowStepData data context; no other logic is defined
 * here.
 */
using System.Windows;
using System.Windows.Controls;
using Torritix.QuickConnect.UI.DataContexts;
using Torritix.QuickConnect.UI.UICommon.Wizard;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab.AddStep
{
    /// <summary>
    /// Interaction logic for Provision_Page3.xaml
    /// </summary>
    public partial class Provision_Page3 : WizardPage
    {
        public Provision_Page3()
        {
            InitializeComponent();
        }

        public override bool Validate()
        {
            WorkflowStepData wsd = DataContext as WorkflowStepData;
            return wsd.ValidateStepMappingPair();
        }

    }
}
