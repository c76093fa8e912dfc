/*
 * Exposes the provision-specific settings of a workflow step. The constructor requires the step's
 * sync settings to exist and to be of the provision type, then keeps them in a field. Every
 * property reads from that settings object, and TargetContainer and InitialPasswordRule also write
 * to it.
 */
using System;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Contains the configuration for a provision step of a workflow.
    /// </summary>
    /// <remarks>
    /// Not intended to be directly instantiated. Use QcService.AddProvisionWorkflowStep to create a new one.
    /// </remarks>
    public class QcProvisionWorkflowStep : QcWorkflowStep, IQcProvisionWorkflowStep
    {
        /// <summary>
        /// Assigned only in the constructor and read by every property, so it is set once an
        /// instance exists.
        /// </summary>
        private readonly ProvisionSyncSettings syncSettings;

        internal QcProvisionWorkflowStep(QcService qcService, WorkflowStep workflowStepConfig)
            : base(qcService, workflowStepConfig)
        {
            // Testing null first keeps Type from being read on a null reference. Any other
            // settings type, such as deprovision, throws an InvalidOperationException with no
            // message after the base constructor has run.
            if (workflowStepConfig.StepSyncSettings == null || workflowStepConfig.StepSyncSettings.Type != SyncSettingsType.Provision)
            {
                throw new InvalidOperationException();
            }
            this.syncSettings = workflowStepConfig.StepSyncSettings.AsProvisionSyncSettings;
        }

        public ContainerNodeCollection ProvisionFromContainers
        {
            get { return this.syncSettings.ProvisionFromContainers; }
        }

        public Filter ProvisionCondition
        {
            get { return this.syncSettings.ProvisionCondition; }
        }

        public ContainerRule TargetContainer
        {
            get { return this.syncSettings.TargetContainer; }
            set { this.syncSettings.TargetContainer = value; }
        }

        public ValueGenerationRuleCollection NameGenerationRules
        {
            get { return this.syncSettings.NameGenerationRules; }
        }

        public AttributeGenerationRuleCollection InitialAttributePopulationRules
        {
            // The public name differs from the settings member it returns, InitialPopulationRules.
            get { return this.syncSettings.InitialPopulationRules; }
        }

        public ValueGenerationRule InitialPasswordRule
        {
            get { return this.syncSettings.InitialPasswordRule; }
            set { this.syncSettings.InitialPasswordRule = value; }
        }

        public AccountControlOptions UserAccountOptions
        {
            get { return this.syncSettings.AccountControl; }
        }
    }
}
