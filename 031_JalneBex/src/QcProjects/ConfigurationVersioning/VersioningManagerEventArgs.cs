/*
 * Event data carrying a versioning item type and a long version, both set once by the constructor
 * and read-only afterwards.
 */
using System;

namespace JalneBex.QcProjects.ConfigurationVersioning
{
    public class VersioningManagerEventArgs : EventArgs
    {
        public VersioningItemType ItemType { get; private set; }
        public long Version { get; private set; }

        public VersioningManagerEventArgs(VersioningItemType itemType, long version)
        {
            ItemType = itemType;
            Version = version;
        }
    }
}
