/*
 * Reads the versioning manager refresh period from the storage registry key as a whole number of
 * minutes and returns it as a TimeSpan.
 */
using System;
using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.ServiceModel;

namespace Torritix.QuickConnect.QcProjects
{
    internal static class RegistrySettingsManager
    {
        private const string storageKeyPath = "SOFTWARE\\Torritix\\Quick Connect\\Storage";

        private const string versioningManagerRefreshPeriodOption = "VersioningManagerRefreshPeriod";
        private const int    defaultVersioningManagerRefreshPeriod = 1; // minutes


        public static TimeSpan ReadVersioningManagerRefreshPeriod()
        {
            // The registry integer counts minutes, so a stored 5 becomes a five-minute TimeSpan.
            return TimeSpan.FromMinutes(RegistryTools.ReadRegistryOption<int>(storageKeyPath, versioningManagerRefreshPeriodOption, defaultVersioningManagerRefreshPeriod));
        }
    }
}
