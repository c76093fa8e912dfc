/*
 * Product-wide strings, built once at type initialization from the executing assembly's
 * AssemblyFileVersionAttribute, plus fixed product and manufacturer names.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace Torritix.QuickConnect
{
    [ExcludeFromCodeCoverage]
    internal static class SolutionWideGlobals
    {
        /// <summary>
        /// If the attribute is missing, indexing [0] throws and the type fails to initialize.
        /// </summary>
        private static readonly Version fileVersion = new Version(
            ((AssemblyFileVersionAttribute)
             Assembly.GetExecutingAssembly().GetCustomAttributes(typeof (AssemblyFileVersionAttribute), true)[0]).Version);

        public static readonly string ProductVersion = fileVersion.ToString(2); // xx.xx
        public static readonly string ProductVersionWithBuildNumber = fileVersion.ToString(3); // xx.xx.xxxx
        public static readonly string ProductVersionWithBuildAndRevisionNumber = fileVersion.ToString(4); // xx.xx.xxxx.xx

        public static readonly string InternalProductNameWithoutVersion = "Contoso Quick Connect";
        public static readonly string ManufacturerName = "Torritix Inc.";
    }
}
