/*
 * Holds the settings for provisioning: which containers and filter pick objects, the target
 * container, name and initial attribute rules, an optional initial password rule and account
 * control options. The collections, filter and options are created with the object and cannot be
 * replaced. Type reports Provision.
 */
using System;

namespace JalneBex.Common.Configuration
{
	public class ProvisionSyncSettings : SyncSettingsBase
	{
		private readonly ContainerNodeCollection provisionFromContainers = new ContainerNodeCollection();
		private readonly Filter provisionCondition = new Filter();
		private ContainerRule targetContainer = null;
		private readonly ValueGenerationRuleCollection nameGenerationRules = new ValueGenerationRuleCollection();
		private readonly AttributeGenerationRuleCollection initialPopulationRules = new AttributeGenerationRuleCollection();
		/// <summary>
		/// Null means no initial password rule.
		/// </summary>
		private ValueGenerationRule initialPasswordRule = null;
		private readonly AccountControlOptions accountControl = new AccountControlOptions();

		internal ProvisionSyncSettings()
		{
		}

		public ContainerNodeCollection ProvisionFromContainers
		{
			get
			{
				return this.provisionFromContainers;
			}
		}

		public Filter ProvisionCondition
		{
			get
			{
				return this.provisionCondition;
			}
		}

		public ContainerRule TargetContainer
		{
			get { return targetContainer; }
			set
			{
				// Null clears the rule; a non-null rule must report IsConfigured, or an
				// ArgumentException is thrown and the old value stays.
				if (value != null && !value.IsConfigured)
				{
					throw new ArgumentException("invalid container rule", "value.IsConfigured");
				}
				this.targetContainer = value;
			}
		}

		public ValueGenerationRuleCollection NameGenerationRules
		{
			get
			{
				return nameGenerationRules;
			}
		}

		public AttributeGenerationRuleCollection InitialPopulationRules
		{
			get
			{
				return this.initialPopulationRules;
			}
		}

		public ValueGenerationRule InitialPasswordRule
		{
			get
			{
				return this.initialPasswordRule;
			}
			set
			{
				// Null clears the rule; a rule with no InnerRule is rejected with an
				// ArgumentException and the old value stays.
				if (value != null && value.InnerRule == null)
				{
					throw new ArgumentException("invalid rule", "value.InnerRule");
				}
				this.initialPasswordRule = value;
			}
		}

		public AccountControlOptions AccountControl
		{
			get
			{
				return accountControl;
			}
		}

		public override SyncSettingsType Type
		{
			get { return SyncSettingsType.Provision; }
		}
	}
}
