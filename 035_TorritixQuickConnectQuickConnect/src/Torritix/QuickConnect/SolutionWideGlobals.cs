/*
 * Sets the assembly's identity attributes and, when the type is first initialized, reads the file
 * version attribute back to derive version strings of two, three and four parts, next to fixed
 * product and manufacturer names.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

[assembly: AssemblyTitle("QuickConnectMigration.Migration.Tool")]
[assembly: AssemblyCopyright("Copyright © Fabrikam Systems 2010 - 2015")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Torritix Inc.")]
[assembly: AssemblyProduct("Northwind Quick Connect")]
[assembly: AssemblyDescription("QuickConnectMigration.Migration.Tool")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]
[assembly: CLSCompliant(true)]

// The assembly version has the format "{Major}.{Minor}.{Build}.{Revision}".
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]


namespace Torritix.QuickConnect
{
    [ExcludeFromCodeCoverage]
    static class SolutionWideGlobals
    {
        /// <summary>
        /// Takes the first AssemblyFileVersionAttribute of the executing assembly and parses its
        /// string with Version, which expects two to four numeric parts.
        /// </summary>
        private static readonly Version fileVersion = new Version(((AssemblyFileVersionAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), true)[0]).Version);
        public static readonly string ProductVersion = fileVersion.ToString(2);
        public static readonly string ProductVersionWithBuildNumber = fileVersion.ToString(3);
        public static readonly string ProductVersionWithBuildAndRevisionNumber = fileVersion.ToString(4);
        public static readonly string InternalProductNameWithoutVersion = "Northwind Quick Connect";
        public static readonly string ManufacturerName = "Torritix Inc.";
    }
}
