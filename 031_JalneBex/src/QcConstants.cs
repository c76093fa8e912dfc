/*
 * Version and name strings computed once when the class is first used. Static initializers run top
 * to bottom, so each field depends on the fields above it.
 */
using System;
using Microsoft.Win32;
using JalneBex.Common.Configuration;

namespace JalneBex
{
    internal static class QcConstants
    {
        private static Version fileVersion = new Version(((System.Reflection.AssemblyFileVersionAttribute)System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyFileVersionAttribute), true)[0]).Version);

        public readonly static string ProductVersion = fileVersion.ToString(2);
        public readonly static string ProductVersionWithBuildNumber = fileVersion.ToString(3);
        public readonly static string ProductVersionWithBuildAndRevisionNumber = fileVersion.ToString(4);

        public readonly static string InternalProductNameWithoutVersion = "Quick Connect";
        public readonly static string InternalProductNameWithVersion = InternalProductNameWithoutVersion + " " + ProductVersion;

        public readonly static string RegistryFolderName = InternalProductNameWithVersion;

        public readonly static string ManufacturerName = "Quest Software, Inc.";

        public const string ProgIdOrigin = "JalneBex4";
    }
}
