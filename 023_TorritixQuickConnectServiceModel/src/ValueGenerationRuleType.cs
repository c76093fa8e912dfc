using System.Xml.Serialization;

namespace Torritix.QuickConnect.ServiceModel
{
	/// <summary>
	/// Value generation rule type.
	/// </summary>
	public enum ValueGenerationRuleType
	{
		/// <summary>
		/// Represents an attribute value
		/// </summary>
		AttributeValue = 0,
		/// <summary>
		/// Represents a ValueGenerationRuleCollection.
		/// </summary>
		Rule = 1,
		/// <summary>
		/// Represents a string value.
		/// </summary>
		StringValue = 2,
		/// <summary>
		/// Represents an empty string value.
		/// </summary>
		NullValue = 3,
		/// <summary>
		/// Represents a parent object.
		/// </summary>
		ParentObject = 4,
		/// <summary>
		/// Represents an extension.
		/// </summary>
		Extension = 5,
		/// <summary>
		/// Represents a rule that references two other rules to merge.
		/// </summary>
		MergeRule = 6,
		/// <summary>
		/// The reference attribute takes the other object's current references (022 ReferenceRulesCalculator).
		/// </summary>
		ReferenceAttributeUpdate = 7
	}
}
