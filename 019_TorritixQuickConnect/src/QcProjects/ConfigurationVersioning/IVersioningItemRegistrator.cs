/*
 * Declares registering an IVersioningItem under a given VersioningItemType value.
 */
namespace Torritix.QuickConnect.QcProjects.ConfigurationVersioning
{
	internal interface IVersioningItemRegistrator
	{
		void RegisterItem(VersioningItemType itemType, IVersioningItem item);
	}
}
