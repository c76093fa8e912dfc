using System.Xml.Serialization;

namespace Torritix.QuickConnect.ServiceModel
{
	/// <summary>
	/// Object rule type.
	/// </summary>
	public enum ObjectRuleType
	{
		/// <summary>
		/// Referenced object
		/// </summary>
		ReferencedObject,

		/// <summary>
		/// Parent container
		/// </summary>
		ParentContainer
	}
}
