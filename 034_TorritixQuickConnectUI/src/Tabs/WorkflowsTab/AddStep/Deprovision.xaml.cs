/*
 * Three deprovision-step wizard pages that share one WorkflowStepData through DataContext. The
 * first page needs a source object type and connection, and the second needs a target object type
 * and connection. Both show the shared unfilled-fields warning before returning false. The third
 * page hands its check to ValidateStepMappingPair and shows no warning of its own.
 */
using System.Windows.Controls;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UI.UICommon.Wizard;
using Torritix.QuickConnect.UI.DataContexts;
using Torritix.QuickConnect.UI.ConfigurationManagers;

namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab.AddStep
{
    //
    // Deprovision_PageX
    //

    public partial class Deprovision_Page3 : WizardPage
    {
        public Deprovision_Page3()
        {
            InitializeComponent();
        }
        public override bool Validate()
        {
            WorkflowStepData wizardData = this.DataContext as WorkflowStepData;
            // Any message shown on failure comes from ValidateStepMappingPair, not from this page.
            return wizardData.ValidateStepMappingPair();
        }
    }

    public partial class Deprovision_Page1 : WizardPage
    {
        public Deprovision_Page1()
        {
            InitializeComponent();
        }
        public override bool Validate()
        {
            bool success = true;

            WorkflowStepData wizardData = this.DataContext as WorkflowStepData;
            // Guid.Empty counts as no connection chosen. A type of "User" with an empty connection
            // id fails just as an empty type does.
            if (string.IsNullOrEmpty(wizardData.Step.SourceObjectType) || wizardData.Step.SourceConnectionId == System.Guid.Empty)
            {
                success = false;
            }

            if (!success)
                ConfigurationValidator.ShowUnfilledWarning();
            return success;
        }
    }

    public partial class Deprovision_Page2 : WizardPage
    {
        public Deprovision_Page2()
        {
            InitializeComponent();
        }
                
        public override bool Validate()
        {
            bool success = true;

            WorkflowStepData wizardData = this.DataContext as WorkflowStepData;
            // Same rule as the first page, applied to the target side of the step.
            if (string.IsNullOrEmpty(wizardData.Step.TargetObjectType) || wizardData.Step.TargetConnectionId == System.Guid.Empty)
            {
                success = false;
            }

            if (!success)
                ConfigurationValidator.ShowUnfilledWarning();
            return success;
        }
    }

}
