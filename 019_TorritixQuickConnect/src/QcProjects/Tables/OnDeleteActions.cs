namespace Torritix.QuickConnect.QcProjects.Tables
{
	/// <summary>
	/// Represents the on delete action for foreign key constraints
	/// </summary>
	public enum OnDeleteActions
	{
		/// <summary>
		/// Performs cascade delete on dependent rows when the referenced row is deleted
		/// </summary>
		CascadeDelete,

		/// <summary>
		/// Sets o null the dependent rows when the referenced row is deleted.
		/// This may require from you to set the foreign key column to be nullable
		/// </summary>
		SetNull,

		/// <summary>
		/// Sets to the default values of dependent rows when the referenced row is deleted
		/// </summary>
		SetDefault,

		/// <summary>
		/// Deleting records which violates relation action is not done
		/// </summary>
		NoAction
	}
}
