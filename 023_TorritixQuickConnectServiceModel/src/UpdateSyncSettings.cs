namespace Torritix.QuickConnect.ServiceModel
{
    using System;
    using Internal;
    using UnifiedConnectorModel;

    /// <summary>
    /// Holds the settings for <see cref="ConfiguredProject.Updating"/> of an existing user by the cross-forest synchronization.
    /// </summary>
    public class UpdateSyncSettings : SyncSettingsBase
    {
        /// <summary>
        /// Found users in any of these containers will be included in the synchronization process for <see cref="ConfiguredProject.Updating"/>
        /// </summary>
        public ContainerNodeCollection UpdateFromContainers
        {
            get { return updateFromContainers; }
        }
        private readonly ContainerNodeCollection updateFromContainers = new ContainerNodeCollection();
        /// <summary>
        /// Found users in the <see cref="ConfiguredProject.Updating"/> containers that meet these conditions will be included in the synchronization process.
        /// </summary>
        public Filter UpdateCondition
        {
            get { return updateCondition; }
        }
        private readonly Filter updateCondition = new Filter();
        /// <summary>
        /// These rules are executed on each user for <see cref="ConfiguredProject.Updating"/>
        /// </summary>
        public AttributeGenerationRuleCollection UpdateRules
        {
            get { return updateRules; }
        }
        private readonly AttributeGenerationRuleCollection updateRules = new AttributeGenerationRuleCollection();
        /// <summary>
        /// The target container, where the existing users should stay for the <see cref="ConfiguredProject.Updating"/>. 
        /// If this rule is 'null' the user can stay wherever it is.
        /// </summary>
        /// <seealso cref="ContainerRule.IsConfigured"/>
        /// <seealso cref="ContainerRuleEx.CreateContainerRule(int,string,string)"/>
        public ContainerRule TargetContainer {
            get { return targetContainer; }
            set {
                // Only configured rules or null are accepted. The serializer assigns through this
                // setter, so a stored unconfigured rule throws during loading.
                if (value != null && !value.IsConfigured)
                    throw new ArgumentException("invalid container rule", "value.IsConfigured");
                targetContainer = value;
            }
        }
        private ContainerRule targetContainer = null;
        /// <summary>
        /// The rules (applied in sequence) for generating a sAMAccountName for the the existing user's target user account
        /// </summary>
        public ValueGenerationRuleCollection NameGenerationRules {
            get { return nameGenerationRules; }
        }
        private readonly ValueGenerationRuleCollection nameGenerationRules = new ValueGenerationRuleCollection();

        /// <inheritdoc />
        public override SyncSettingsType Type
        {
            get { return SyncSettingsType.Update; }
        }

        /// <summary>
        /// Instances are created only inside the assembly, for example by the serializer.
        /// </summary>
        internal UpdateSyncSettings() { }
    }
}
