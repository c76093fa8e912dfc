/*
 * Holds the settings for deprovisioning: which containers and filter pick objects, what action to
 * take, and the rules for attributes, the target container and names. The collection and filter
 * members are created with the object and cannot be replaced, so callers work with the instances
 * they get back. Criteria, Action and TargetContainer can be reassigned. Type reports Deprovision
 * so code holding a SyncSettingsBase can tell this kind apart.
 */
using System;

namespace JalneBex.Common.Configuration
{
	public class DeprovisionSyncSettings : SyncSettingsBase
	{
		/// <summary>
		/// Starts at None and stays there until a caller sets Criteria.
		/// </summary>
		private DeprovisionCriteria criteria = DeprovisionCriteria.None;
		private readonly ContainerNodeCollection deprovisionFromContainers = new ContainerNodeCollection();
		private readonly Filter deprovisionCondition = new Filter();
		/// <summary>
		/// Starts at Delete unless a caller picks another action.
		/// </summary>
		private DeprovisionAction action = DeprovisionAction.Delete;
		private readonly AttributeGenerationRuleCollection deprovisionRules = new AttributeGenerationRuleCollection();
		/// <summary>
		/// Null means no target container rule has been set.
		/// </summary>
		private ContainerRule targetContainer = null;
		private readonly ValueGenerationRuleCollection nameGenerationRules = new ValueGenerationRuleCollection();

		/// <summary>
		/// Internal, so only code in this assembly can create these settings.
		/// </summary>
		internal DeprovisionSyncSettings()
		{
		}

		public DeprovisionCriteria Criteria
		{
			get
			{
				return this.criteria;
			}
			set
			{
				this.criteria = value;
			}
		}

		public ContainerNodeCollection DeprovisionFromContainers
		{
			get
			{
				return this.deprovisionFromContainers;
			}
		}

		public Filter DeprovisionCondition
		{
			get
			{
				return this.deprovisionCondition;
			}
		}

		public DeprovisionAction Action
		{
			get
			{
				return this.action;
			}
			set
			{
				this.action = value;
			}
		}

		public AttributeGenerationRuleCollection DeprovisionRules
		{
			get
			{
				return this.deprovisionRules;
			}
		}

		public ContainerRule TargetContainer
		{
			get { return targetContainer; }
			set
			{
				// Null is allowed and clears the rule; a non-null rule must report IsConfigured,
				// or an ArgumentException is thrown and the old value stays.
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

		public override SyncSettingsType Type
		{
			get { return SyncSettingsType.Deprovision; }
		}
	}
}
