/*
 * Pairs a VersioningItemType with a long version; the type is fixed after construction, while the
 * version can be reassigned.
 */
namespace JalneBex.QcProjects.ConfigurationVersioning
{
    internal class VersioningItem
    {
        public VersioningItemType ItemType { get; private set; }

        public long Version { get; set; }

        public VersioningItem(VersioningItemType itemType, long version)
        {
            ItemType = itemType;
            Version = version;
        }
    }
}
