/*
 * Accepts versioning items, each registered under a VersioningItemType key.
 */
namespace JalneBex.QcProjects.ConfigurationVersioning
{
	interface IVersioningItemRegistrator
	{
		void RegisterItem(VersioningItemType itemType, IVersioningItem item);
	}
}
