/*
 * Pairs a versioning item type with its current version number; the type is fixed once created,
 * while the version can be updated.
 */
using System;

namespace Torritix.QuickConnect.QcProjects.ConfigurationVersioning
{
    internal class VersioningItem
    {
        public VersioningItemType ItemType { get; private set; }
        public Int64 Version { get; set; }

        public VersioningItem(VersioningItemType itemType, Int64 version)
        {
            ItemType = itemType;
            Version = version;
        }
    }
}
