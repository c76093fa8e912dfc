namespace Torritix.QuickConnect.QcProjects.ConfigurationVersioning
{
	/// <summary>
	/// Represents a items wich can be versioned for changes.
	/// </summary>
	public enum VersioningItemType : int
	{
		/// <summary>
		/// Invocation workflows
		/// </summary>
		Workflows = 0,

		/// <summary>
		/// Connections
		/// </summary>
		Connections = 1,

		/// <summary>
		/// Workflow schedulings
		/// </summary>
		WorkflowSchedule = 2,

		/// <summary>
		/// Mapping schedules
		/// </summary>
		MappingSchedule = 3,

		/// <summary>
		/// Password sync rules
		/// </summary>
		PasswordSync = 4,

		/// <summary>
		/// ClearSyncHistorySchedule
		/// </summary>
		ClearSyncHistorySchedule = 5,
	}
}
