/*
 * String names for versioning items; the set does not match VersioningItemType one to one, having
 * PasswordStorage where the enum has PasswordSync and no ClearSyncHistorySchedule entry.
 */
namespace JalneBex.QcProjects.ConfigurationVersioning
{
	static class VersioningItemNames
	{
		public const string Workflows = "Workflows";
		public const string Connections = "Connections";
		public const string WorkflowSchedule = "WorkflowSchedule";
		public const string MappingSchedule = "MappingSchedule";
		public const string PasswordStorage = "PasswordStorage";
	}
}
