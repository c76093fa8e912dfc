/*
 * Exposes the update-type settings of one workflow step. The constructor rejects any step whose
 * sync settings are missing or of another type, then keeps the UpdateSyncSettings taken from that
 * step. Each property reads from that object, and TargetContainer also writes to it.
 */
using System;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    public class QcUpdateWorkflowStep : QcWorkflowStep, IQcUpdateWorkflowStep
    {

        private readonly UpdateSyncSettings syncSettings;

        internal QcUpdateWorkflowStep(QcService qcService, WorkflowStep workflowStepConfig)
            : base(qcService, workflowStepConfig)
        {
            // Checked before AsUpdateSyncSettings is read, so a provision or deprovision step
            // fails here with an InvalidOperationException that carries no message.
            if (workflowStepConfig.StepSyncSettings == null || workflowStepConfig.StepSyncSettings.Type != SyncSettingsType.Update)
            {
                throw new InvalidOperationException();
            }

            syncSettings = workflowStepConfig.StepSyncSettings.AsUpdateSyncSettings;
        }

        public ContainerNodeCollection UpdateFromContainers
        {
            get
            {
                return syncSettings.UpdateFromContainers;
            }
        }

        public Filter UpdateCondition
        {
            get
            {
                return syncSettings.UpdateCondition;
            }
        }

        public AttributeGenerationRuleCollection UpdateAttributeRules
        {
            get
            {
                return syncSettings.UpdateRules;
            }
        }

        public ContainerRule TargetContainer
        {
            get
            {
                return syncSettings.TargetContainer;
            }
            // The only setter in this class; every other member just returns what the held
            // settings object returns.
            set
            {
                syncSettings.TargetContainer = value;
            }
        }

        public ValueGenerationRuleCollection NameGenerationRules
        {
            get
            {
                return syncSettings.NameGenerationRules;
            }
        }

    }
}
