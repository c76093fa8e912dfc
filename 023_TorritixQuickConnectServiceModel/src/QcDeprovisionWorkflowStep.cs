/*
 * Exposes the deprovision-specific settings of a workflow step. The constructor checks that the
 * step's sync settings exist and are of the deprovision type, then keeps them in a field. Every
 * property reads from that settings object, and Criteria, Action and TargetContainer also write to
 * it.
 */
using System;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Contains the configuration for a deprovision step of a workflow.
    /// </summary>
    /// <remarks>
    /// Not intended to be directly instantiated. Use QcService.AddDeprovisionWorkflowStep to create a new one.
    /// </remarks>
    public class QcDeprovisionWorkflowStep : QcWorkflowStep, IQcDeprovisionWorkflowStep
    {
        /// <summary>
        /// Set once in the constructor and read by every property below, so it is set for any
        /// constructed instance.
        /// </summary>
        private readonly DeprovisionSyncSettings syncSettings;

        internal QcDeprovisionWorkflowStep(QcService qcService, WorkflowStep workflowStepConfig)
            : base(qcService, workflowStepConfig)
        {
            // Null is tested first so the || short-circuits before Type is read. The base
            // constructor has already run by this point, so a missing or mismatched settings
            // object throws a message-less InvalidOperationException only after the base part is
            // built.
            if (workflowStepConfig.StepSyncSettings == null || workflowStepConfig.StepSyncSettings.Type != SyncSettingsType.Deprovision)
            {
                throw new InvalidOperationException();
            }
            this.syncSettings = workflowStepConfig.StepSyncSettings.AsDeprovisionSyncSettings;
        }

        public DeprovisionCriteria Criteria
        {
            get { return this.syncSettings.Criteria; }
            set { this.syncSettings.Criteria = value; }
        }

        public ContainerNodeCollection DeprovisionFromContainers
        {
            get { return this.syncSettings.DeprovisionFromContainers; }
        }

        public Filter DeprovisionCondition
        {
            get { return this.syncSettings.DeprovisionCondition; }
        }

        public DeprovisionAction Action
        {
            get { return this.syncSettings.Action; }
            set { this.syncSettings.Action = value; }
        }

        public AttributeGenerationRuleCollection DeprovisionRules
        {
            get { return this.syncSettings.DeprovisionRules; }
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
    }
}
