/*
 * Holds string constants for versioning items, each value spelled exactly like its field name.
 */
namespace Torritix.QuickConnect.QcProjects.ConfigurationVersioning
{
	internal static class VersioningItemNames
	{
		/// <summary>
		/// These first four values match VersioningItemType member names.
		/// </summary>
		public const string Workflows = "Workflows";
		public const string Connections = "Connections";
		public const string WorkflowSchedule = "WorkflowSchedule";
		public const string MappingSchedule = "MappingSchedule";
		public const string PasswordStorage = "PasswordStorage";
	}
}
