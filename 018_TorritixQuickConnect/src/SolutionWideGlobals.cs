using System;
using System.Reflection;

namespace Torritix.QuickConnect
{
    internal static class SolutionWideGlobals
    {
        /// <summary>
        /// The attribute must exist and have four version parts, or type initialization fails.
        /// </summary>
        private static Version fileVersion = new Version(((AssemblyFileVersionAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), true)[0]).Version);

        public static readonly string ProductVersion = fileVersion.ToString(2);
        public static readonly string ProductVersionWithBuildNumber = fileVersion.ToString(3);
        public static readonly string ProductVersionWithBuildAndRevisionNumber = fileVersion.ToString(4);
        public static readonly string InternalProductNameWithoutVersion = "Fabrikam Quick Connect Express for Active Directory";
        public static readonly string ManufacturerName = "Torritix Inc.";
    }
}
