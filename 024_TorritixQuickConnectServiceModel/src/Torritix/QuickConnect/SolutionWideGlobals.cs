/*
 * Reads the executing assembly's file version once, during static initialization, and exposes it
 * as strings with two, three or four components, together with fixed name strings.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace Torritix.QuickConnect
{
    [ExcludeFromCodeCoverage]
    static class SolutionWideGlobals
    {
        /// <summary>
        /// Takes the first AssemblyFileVersionAttribute. If the assembly has none, indexing [0]
        /// throws, and the class's static initialization fails.
        /// </summary>
        private static readonly Version fileVersion = new Version(((AssemblyFileVersionAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), true)[0]).Version);

        /// <summary>
        /// For a file version a.b.c.d, these give "a.b", "a.b.c" and "a.b.c.d".
        /// </summary>
        public static readonly string ProductVersion = fileVersion.ToString(2);
        public static readonly string ProductVersionWithBuildNumber = fileVersion.ToString(3);
        public static readonly string ProductVersionWithBuildAndRevisionNumber = fileVersion.ToString(4);
        public static readonly string InternalProductNameWithoutVersion = "Northwind Quick Connect";
        public static readonly string ManufacturerName = "Torritix Inc.";           
    }
}
