using System;
using System.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ServiceModel
{
	/// <summary>
	/// Specifies cross-server password synchronization between a source and a target connection.  
	/// </summary>
	public interface IQcPasswordSynchronizationRule
	{
		/// <summary>
		/// gets the unique identifier associated with an IQcPasswordSynchronizationRule.
		/// </summary>
		Guid Id
		{ get; }

		/// <summary>
		/// Gets/Sets the source connectionId specified for a IQcPasswordSynchronizationRule
		/// </summary>
		Guid SourceConnectionId
		{ get; set; }
		
		/// <summary>
		/// Sets/Gets the target connectionId specified for a IQcPasswordSynchronizationRule
		/// </summary>
		Guid TargetConnectionId
		{ get; set; }

		/// <summary>
		/// Sets/Gets the source objectType specified for a IQcPasswordSynchronizationRule
		/// </summary>
		string SourceObjectType
		{ get; set; }
		
		/// <summary>
		/// Sets/Gets the target objectType specified for a IQcPasswordSynchronizationRule
		/// </summary>
		string TargetObjectType
		{ get; set; }

		/// <summary>
		/// Gets/Sets the RetryCount specified for a IQcPasswordSynchronizationRule.
		/// </summary>
		int RetryCount
		{ get; set; }

		/// <summary>
		/// Gets the AttributeGenerationRuleCollection specified for a QcPasswordSynchronizationRule.
		/// </summary>
		AttributeGenerationRuleCollection AttributeRules
		{ get; }

		/// <summary>
		/// Gets/Sets the PasswordTransformationExtension specified for an IQcPasswordSynchronizationRule.
		/// </summary>
		ExtensionCommand PasswordTransformationExtension
		{ get; set; }

		/// <summary>
		/// Saves the configuration of this password synchronization rule.
		/// </summary>
		void SaveConfiguration();
	}
}
