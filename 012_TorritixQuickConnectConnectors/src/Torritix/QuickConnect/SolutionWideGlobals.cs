using System;
using System.Reflection;

namespace Torritix.QuickConnect
{
    /// <summary>
    /// SolutionWideGlobals
    /// Contains the product version in several formats, the internal product name and the manufacturer name.
    /// </summary>
    internal static class SolutionWideGlobals
    {
        /// <summary>
        /// Read once at type initialization from the executing assembly's file version attribute;
        /// with the assembly's "5.1.0.6375" this gives "5.1", "5.1.0" and "5.1.0.6375" below. If
        /// the attribute is missing, indexing [0] throws and the type fails to initialize.
        /// </summary>
        private static Version fileVersion = new Version(
               ((AssemblyFileVersionAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), true)[0]).Version);

        /// <summary>
        /// Display version number. Example: "9.5"
        /// </summary>
        public static readonly string ProductVersion = fileVersion.ToString(2);

        /// <summary>
        /// Version number. Example: "9.5.0"
        /// </summary>
        public static readonly string ProductVersionWithBuildNumber = fileVersion.ToString(3);

        /// <summary>
        /// Technical version number. Example: "9.5.0.0"
        /// </summary>
        public static readonly string ProductVersionWithBuildAndRevisionNumber = fileVersion.ToString(4);

        public static readonly string InternalProductNameWithoutVersion = "Northwind Quick Connect Express for Active Directory";

        public static readonly string ManufacturerName = "Torritix Inc.";
    }
}
