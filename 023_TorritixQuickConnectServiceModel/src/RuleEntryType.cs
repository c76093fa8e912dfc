using System.Xml.Serialization;

namespace Torritix.QuickConnect.ServiceModel
{
	/// <summary>
	/// Rule entry type.
	/// </summary>
	public enum RuleEntryType
	{
		/// <summary>
		/// Attribute
		/// </summary>
		Attribute,

		/// <summary>
		/// Text
		/// </summary>
		Text
	}
}
