/*
 * Builds version strings from the executing assembly's file-version attribute when the type
 * initializes, beside fixed product and manufacturer names.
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
        /// Takes the first AssemblyFileVersionAttribute; with none present the indexing throws and
        /// type initialization fails.
        /// </summary>
        private static readonly Version fileVersion = new Version(((AssemblyFileVersionAttribute) (Assembly.GetExecutingAssembly().GetCustomAttributes(typeof (AssemblyFileVersionAttribute), true)[0])).Version);

        // ReSharper disable InconsistentNaming
        public static readonly string ProductVersion = fileVersion.ToString(2);
        public static readonly string ProductVersionWithBuildNumber = fileVersion.ToString(3);
        public static readonly string ProductVersionWithBuildAndRevisionNumber = fileVersion.ToString(4);

        public static readonly string InternalProductNameWithoutVersion = "Northwind Quick Connect";

        public static readonly string ManufacturerName = "Torritix Inc.";
        // ReSharper restore InconsistentNaming
    }
}
