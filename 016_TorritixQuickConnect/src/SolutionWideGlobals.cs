/*
 * Derives product version strings from the executing assembly's file version attribute and holds
 * fixed product and manufacturer names for use across the solution.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace Torritix.QuickConnect
{
    [ExcludeFromCodeCoverage]
    static class SolutionWideGlobals
    {
        private static readonly Version fileVersion =
            new Version(((AssemblyFileVersionAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), true)[0]).Version);

        /// <summary>
        /// Version.ToString(n) keeps the first n parts, so a file version a.b.c.d gives a.b, a.b.c
        /// and a.b.c.d.
        /// </summary>
        public static readonly string ProductVersion = fileVersion.ToString(2);
        public static readonly string ProductVersionWithBuildNumber = fileVersion.ToString(3);
        public static readonly string ProductVersionWithBuildAndRevisionNumber = fileVersion.ToString(4);
        public static readonly string InternalProductNameWithoutVersion = "Example Vendor Quick Connect";
        public static readonly string ManufacturerName = "Torritix Inc.";
    }
}
