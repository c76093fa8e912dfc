using System;

namespace Torritix.QuickConnect
{
    internal static class SolutionWideGlobals
    {
        /// <summary>
        /// Reads the assembly's file version attribute once; it throws if the attribute is missing.
        /// </summary>
        static Version fileVersion = new Version(((System.Reflection.AssemblyFileVersionAttribute)System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyFileVersionAttribute), true)[0]).Version);

        // The two digit version number of this solution. ("4.3")
        public static readonly string ProductVersion = fileVersion.ToString(2);
        // The three part version number of this solution. ("4.3.1058")
        public static readonly string ProductVersionWithBuildNumber = fileVersion.ToString(3);
        // The four part version number of this solution. ("4.3.1058.169")
        public static readonly string ProductVersionWithBuildAndRevisionNumber = fileVersion.ToString(4);
        // Product name
        public static readonly string InternalProductNameWithoutVersion = "Fabrikam Quick Connect Express for Active Directory";
        // Business name
        public static readonly string ManufacturerName = "Torritix Inc.";
    }
}
