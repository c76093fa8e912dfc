namespace Torritix.QuickConnect.ServiceModel
{
	/// <summary>
	/// Mv handling options.
	/// </summary>
	public enum MergeMethod
	{
		/// <summary>
		/// Update the SourceEntry entries mv collection, 
		/// with values from the TargetEntry entries mv collection, such that 
		/// the mv attribute in the SourceEntry is a superclass of 
		/// the mv attribute in the TargetEntry.
		/// </summary>
		OneWayMerge,

		/// <summary>
		/// Update the SourceEntry entries mv collection, 
		/// with values from the TargetEntry entries mv collection, such that 
		/// the mv attribute in the SourceEntry is a equal to the 
		/// the mv attribute in the TargetEntry, that is, making subtractions as necessary.
		/// </summary>
		TwoWayMerge
	}
}
