/*
 * Exposes product version strings taken from the running assembly's file version attribute,
 * together with fixed product and manufacturer names.
 */
using System;
using System.Reflection;

namespace Torritix.QuickConnect
{
    internal static class SolutionWideGlobals
    {
        /// <summary>
        /// Indexing [0] throws while the type initializes if the assembly has no file version
        /// attribute.
        /// </summary>
        private static Version fileVersion = new Version(((AssemblyFileVersionAttribute)Assembly.GetExecutingAssembly()
                   .GetCustomAttributes(typeof(AssemblyFileVersionAttribute), true)[0]).Version);
        public readonly static string ProductVersion = fileVersion.ToString(2);
        public readonly static string ProductVersionWithBuildNumber = fileVersion.ToString(3);
        public readonly static string ProductVersionWithBuildAndRevisionNumber = fileVersion.ToString(4);

        public readonly static string InternalProductNameWithoutVersion = "Sample Vendor Quick Connect Express for Active Directory";

        public readonly static string ManufacturerName = "Torritix Inc.";
    }
}
