/*
 * Two provision-step wizard pages that read a shared WorkflowStepData from DataContext and show
 * the unfilled-fields warning when a check fails. The first page needs a source object type and
 * connection. The second page needs a target object type and connection, plus settings that depend
 * on what the target connector supports.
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
    // Provision_PageX
    //

    public partial class Provision_Page2 : WizardPage
    {
        public Provision_Page2()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fails on an empty target type or connection id. It also fails if the connector supports
        /// provision names and the type is not in its names exception list but there are zero name
        /// generation rules. Likewise it fails if the connector supports containers and the type is
        /// not in its containers exception list but TargetContainer is null. Example: a containers
        /// exception list of ["Group"] with type "User" and no container fails, while type "Group"
        /// skips the container check.
        /// </summary>
        public override bool Validate()
        {
            bool success = true;

            WorkflowStepData input = this.DataContext as WorkflowStepData;
            if (string.IsNullOrEmpty(input.Step.TargetObjectType) ||
                input.Step.TargetConnectionId == System.Guid.Empty ||
                (input.TargetConnectionData.ConnectorConfig.SupportsProvisionNames &&
                ((!input.TargetConnectionData.ConnectorConfig.SupportsNamesExceptObjectTypes.Contains(input.Step.TargetObjectType) &&
                    input.Step.StepSyncSettings.AsProvisionSyncSettings.NameGenerationRules.Count == 0))) ||
                (input.TargetConnectionData.ConnectorConfig.SupportsContainers &&
                (!input.TargetConnectionData.ConnectorConfig.SupportsContainersExceptObjectTypes.Contains(input.Step.TargetObjectType) &&
                    input.Step.StepSyncSettings.AsProvisionSyncSettings.TargetContainer == null)))
            {
                success = false;
            }

            if (!success)
                ConfigurationValidator.ShowUnfilledWarning();
            return success;
        }
    }

    public partial class Provision_Page1 : WizardPage
    {
        public Provision_Page1()
        {
            InitializeComponent();
        }
        public override bool Validate()
        {
            bool success = true;

            var wizardData = this.DataContext as WorkflowStepData;
            // Guid.Empty is taken to mean no source connection has been chosen.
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
