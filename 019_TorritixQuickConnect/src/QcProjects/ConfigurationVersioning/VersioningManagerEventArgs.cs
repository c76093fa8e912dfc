/*
 * Event data carrying the item type whose version changed, together with that version.
 */
using System;

namespace Torritix.QuickConnect.QcProjects.ConfigurationVersioning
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
