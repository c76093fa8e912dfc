/*
 * Reads a refresh period as whole minutes from a fixed registry key and returns it as a TimeSpan.
 */
using System;
using Microsoft.Win32;
using JalneBex.Common;

namespace JalneBex.QcProjects
{
    internal static class RegistrySettingsManager
    {
        #region Static Version and Diagnostics registry settings

        private const string storageKeyPath = @"SOFTWARE\Quest Software\Quick Connect\Storage";
        
        private const string versioningManagerRefreshPeriodOption = "VersioningManagerRefreshPeriod";
        private const int defaultVersioningManagerRefreshPeriod = 1;

        public static TimeSpan ReadVersioningManagerRefreshPeriod()
        {
            // The last argument is the fallback of 1 minute; a stored value of 5 yields
            // TimeSpan.FromMinutes(5), five minutes.
            int time = RegistryTools.ReadRegistryOption(storageKeyPath, versioningManagerRefreshPeriodOption,  defaultVersioningManagerRefreshPeriod);
            // Convert to time span and return
            return TimeSpan.FromMinutes(time);
        }


        #endregion
    }
}
