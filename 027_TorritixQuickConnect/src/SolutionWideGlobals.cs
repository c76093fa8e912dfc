/*
 * Holds fixed product and manufacturer names and version strings read once, when the type
 * initializes, from the executing assembly's file version.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace Torritix.QuickConnect
{
    [ExcludeFromCodeCoverage]
    static class SolutionWideGlobals
    {
        static readonly Version fileVersion = new Version(((AssemblyFileVersionAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), true)[0]).Version);
        public static readonly string ProductVersion = fileVersion.ToString(2);
        public static readonly string ProductVersionWithBuildNumber = fileVersion.ToString(3);
        public static readonly string ProductVersionWithBuildAndRevisionNumber = fileVersion.ToString(4);
        public static readonly string InternalProductNameWithoutVersion = "Fabrikam Quick Connect";
        public static readonly string ManufacturerName = "Torritix Inc.";
    }
}
