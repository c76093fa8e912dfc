using System;
using System.Linq;
using System.Xml;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    using UnifiedConnectorModel;
    using UnifiedConnectorModel.Internal;

    #region SyncSettingsBase
    /// <summary>
    /// Represents configurations settings for the specific synchronization operation.
    /// </summary>
    public abstract class SyncSettingsBase
    {
        /// <summary>
        /// Get the sync operation type.
        /// </summary>
        public abstract SyncSettingsType Type { get; }
    }
    #endregion

    #region DeprovisionSyncSettings
    /// <summary>
    /// Represents configuration settings for the Deprovision sync operation.
    /// </summary>
    public class DeprovisionSyncSettings : SyncSettingsBase
    {
        #region Constructor

        internal DeprovisionSyncSettings() { }

        #endregion
        #region Public Members

        /// <summary>
        /// Gets or sets critetia to evaluate whether to deprovision a user for a connection.
        /// </summary>
        public DeprovisionCriteria Criteria { get { return criteria; } set { criteria = value; } }

        /// <summary>
        /// Gets collection of containers from whic to deprovision from, if null then operate from all
        /// </summary>
        public ContainerNodeCollection DeprovisionFromContainers { get { return deprovisionFromContainers; } }

        /// <summary>
        /// Gets provision condition to perform deprovisioning only on users matching 
        /// </summary>
        public Filter DeprovisionCondition { get { return deprovisionCondition; } }

        /// <summary>
        /// Gets or sets the action to perform on deprovisioned users.
        /// </summary>
        public DeprovisionAction Action { get { return action; } set { action = value; } }

        /// <summary>
        /// Gets deprovisioning rules to populate attributes on the user.
        /// </summary>
        public AttributeGenerationRuleCollection DeprovisionRules { get { return deprovisionRules; } }

        /// <summary>
        /// Gets or sets the container to which the user is moved if the Action is configured as move.
        /// </summary>
        public ContainerRule TargetContainer
        {
            get { return targetContainer; }
            set
            {
                // A null value clears the target container; a non-null value must already be
                // configured.
                if (value != null && !value.IsConfigured)
                    throw new ArgumentException("invalid container rule", "value.IsConfigured");

                targetContainer = value;
            }
        }

        /// <summary>
        /// Gets ValueGenerationRule to calculate name for object in which deprovisioning will be performed
        /// </summary>
        public ValueGenerationRuleCollection NameGenerationRules { get { return nameGenerationRules; } }

        /// <summary>
        /// Gets the sync operation type.
        /// </summary>
        public override SyncSettingsType Type
        {
            get { return SyncSettingsType.Deprovision; }
        }

        #endregion

        #region Private Members

        private readonly ContainerNodeCollection deprovisionFromContainers = new ContainerNodeCollection();
        private readonly Filter deprovisionCondition = new Filter();

        private DeprovisionCriteria criteria;
        private DeprovisionAction action;
        private readonly AttributeGenerationRuleCollection deprovisionRules = new AttributeGenerationRuleCollection();
        private ContainerRule targetContainer;
        private readonly ValueGenerationRuleCollection nameGenerationRules = new ValueGenerationRuleCollection();

        #endregion
    }
    #endregion

    #region ProvisionSyncSettings
    /// <summary>
    /// Represents configurations settings for the Provision sync operation.
    /// </summary>
    public class ProvisionSyncSettings : SyncSettingsBase
    {
        #region Constructor

        internal ProvisionSyncSettings() { }

        #endregion
        #region Public Members

        /// <summary>
        /// Gets collection of containers from where to provision users, if null then operate from all
        /// </summary>
        public ContainerNodeCollection ProvisionFromContainers { get { return provisionFromContainers; } }

        /// <summary>
        /// Gets provision condition to perform provisioning only on users matching 
        /// </summary>
        public Filter ProvisionCondition { get { return provisionCondition; } }

        /// <summary>
        /// Gets or sets the container to which the user is moved if the Action is configured as move.
        /// </summary>
        public ContainerRule TargetContainer
        {
            get { return targetContainer; }
            set
            {
                if (value != null && !value.IsConfigured)
                    throw new ArgumentException("invalid container rule", "value.IsConfigured");

                targetContainer = value;
            }
        }

        /// <summary>
        /// Gets ValueGenerationRule to calculate name for object in which provisioning will be performed
        /// </summary>
        public ValueGenerationRuleCollection NameGenerationRules { get { return nameGenerationRules; } }

        /// <summary>
        /// Gets provision rules to populate attributes on provisioned user.
        /// </summary>
        public AttributeGenerationRuleCollection InitialPopulationRules { get { return initialPopulationRules; } }

        /// <summary>
        /// Gets intial password rule to evaluate password for provisioned user
        /// </summary>
        public ValueGenerationRule InitialPasswordRule
        {
            get { return initialPasswordRule; }

            set
            {
                // A null value clears the initial password rule; a non-null value must wrap an
                // inner rule.
                if (value != null &&
                    value.InnerRule == null)
                    throw new ArgumentException("invalid rule", "value.InnerRule");

                initialPasswordRule = value;
            }
        }

        /// <summary>
        /// Gets AccountControl rule for provisioning.
        /// </summary>
        public AccountControlOptions AccountControl { get { return accountControl; } }

        /// <summary>
        /// Get the sync operation type.
        /// </summary>
        public override SyncSettingsType Type
        {
            get { return SyncSettingsType.Provision; }
        }

        #endregion

        #region Private Members

        private readonly ContainerNodeCollection provisionFromContainers = new ContainerNodeCollection();
        private readonly Filter provisionCondition = new Filter();
        private ContainerRule targetContainer;
        private readonly ValueGenerationRuleCollection nameGenerationRules = new ValueGenerationRuleCollection();
        private readonly AttributeGenerationRuleCollection initialPopulationRules = new AttributeGenerationRuleCollection();
        private ValueGenerationRule initialPasswordRule;
        private readonly AccountControlOptions accountControl = new AccountControlOptions();

        #endregion
    }
    #endregion

    #region SyncSettings
    /// <summary>
    /// A wrapper that holds one of the provision, deprovision or update settings and serializes it
    /// through SyncSettingsSerializer.
    /// </summary>
    public class SyncSettings : ConfigurationObject<SyncSettings>
    {
        internal SyncSettingsBase InnerSettings
        {
            get { return innerSettings; }
        }

        /// <summary>
        /// Used before deserialization; innerSettings stays null until ReadXml runs, and Type
        /// throws NullReferenceException until then.
        /// </summary>
        public SyncSettings() { }

        internal SyncSettings(SyncSettingsBase settings)
        {
            if (settings == null)
                throw new ArgumentNullException();

            innerSettings = settings;
        }

        /// <summary>
        /// Only one of the As properties is non-null, the one that matches the inner settings type.
        /// </summary>
        public SyncSettingsType Type { get { return innerSettings.Type; } }

        public ProvisionSyncSettings AsProvisionSyncSettings { get { return innerSettings as ProvisionSyncSettings; } }
        public DeprovisionSyncSettings AsDeprovisionSyncSettings { get { return innerSettings as DeprovisionSyncSettings; } }
        public UpdateSyncSettings AsUpdateSyncSettings { get { return innerSettings as UpdateSyncSettings; } }

        public override void ReadXml(XmlReader reader)
        {
            // Replaces the inner settings as a whole, so the settings type can change on load.
            innerSettings = SyncSettingsSerializer.ReadXml(reader);
        }

        public override void WriteXml(XmlWriter writer)
        {
            SyncSettingsSerializer.WriteXml(writer, innerSettings);
        }

        private SyncSettingsBase innerSettings;
    }

    #endregion

    #region SyncSettingsFactory
    /// <summary>
    /// Provides all factory methods for SyncSettings.
    /// </summary>
    public static class SyncSettingsFactory
    {
        #region Factory methods

        /// <summary>
        /// Creates a new SyncSettings instance of SyncSettingsProvision type.
        /// </summary>
        public static SyncSettings CreateProvisionSyncSettings()
        {
            return new SyncSettings(new ProvisionSyncSettings());
        }

        /// <summary>
        /// Creates a new SyncSettings instance of SyncSettingsDeprovision type.
        /// </summary>
        public static SyncSettings CreateDeprovisionSyncSettings()
        {
            return new SyncSettings(new DeprovisionSyncSettings());
        }

        /// <summary>
        /// Creates a new SyncSettings instance of SyncSettingsUpdate type.
        /// </summary>
        public static SyncSettings CreateUpdateSyncSettings()
        {
            return new SyncSettings(new UpdateSyncSettings());
        }

        #endregion
    }
    #endregion
}
