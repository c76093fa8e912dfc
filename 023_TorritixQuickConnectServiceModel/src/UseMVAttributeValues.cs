using Torritix.QuickConnect.ServiceModel.Internal;



namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Rule handling options for multi-value attributes.
    /// </summary>
	public enum UseMVAttributeValues
	{
		/// <summary>
		/// Take all values of the mv attribute
		/// </summary>
		AllValues,

		/// <summary>
		/// Take the first value of the mv attribute
		/// </summary>
		FirstValue,
		
		/// <summary>
		/// Take the last value of the mv attribute
		/// </summary>
		LastValue
	}
}
