/*
 * Three update-step wizard pages that share one WorkflowStepData through DataContext. The first
 * page checks the source object type and connection, the second checks the target pair, and both
 * show the unfilled-fields warning when a check fails. The third page checks the mapping through
 * ValidateStepMappingPair.
 */
using System.Windows.Controls;
using Torritix.QuickConnect.UI.UICommon.Wizard;
using Torritix.QuickConnect.UI.DataContexts;
using Torritix.QuickConnect.UI.ConfigurationManagers;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UI.BasicControls;

namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab.AddStep
{
    //
    // Update_PageX
    //

    public partial class Update_Page3 : WizardPage
    {
        public Update_Page3()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Shows no warning here; any message comes from ValidateStepMappingPair.
        /// </summary>
        public override bool Validate()
        {
            WorkflowStepData wizardData = this.DataContext as WorkflowStepData;
            return wizardData.ValidateStepMappingPair();
        }
    }

    public partial class Update_Page2 : WizardPage
    {
        public Update_Page2()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Unlike the provision target page, no name-rule or container checks are done; only the
        /// type and connection are required.
        /// </summary>
        public override bool Validate()
        {
            bool success = true;

            WorkflowStepData input = this.DataContext as WorkflowStepData;
            if (string.IsNullOrEmpty(input.Step.TargetObjectType) || input.Step.TargetConnectionId == System.Guid.Empty)
            {
                success = false;
            }

            if (!success)
                ConfigurationValidator.ShowUnfilledWarning();
            return success;
        }
    }

    public partial class Update_Page1 : WizardPage
    {
        public Update_Page1()
        {
            InitializeComponent();
        }
        /// <summary>
        /// A null or empty source type, or a Guid.Empty connection id, fails the page.
        /// </summary>
        public override bool Validate()
        {
            bool success = true;

            var wizardData = this.DataContext as WorkflowStepData;
            if (string.IsNullOrEmpty(wizardData.Step.SourceObjectType) || wizardData.Step.SourceConnectionId == System.Guid.Empty)
            {
                success = false;
            }

            if (!success)
                ConfigurationValidator.ShowUnfilledWarning();
            return success;
        }
    }
}
