/*
 * Kinds of versioned configuration; handlers are registered per kind through
 * IVersioningManager.RegisterHandler.
 */
namespace JalneBex.QcProjects.ConfigurationVersioning
{
	public enum VersioningItemType
	{
		Workflows,
		Connections,
		WorkflowSchedule,
		MappingSchedule,
		PasswordSync,
		ClearSyncHistorySchedule
	}
}
