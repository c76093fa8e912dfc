/*
 * Exposes version strings derived from the executing assembly's file version attribute, plus fixed
 * product and manufacturer names.
 */
using Torritix.QuickConnect.UnifiedConnectorModel;
using System;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.QuickConnect
{
    [ExcludeFromCodeCoverage]
    static class SolutionWideGlobals
    {
        static readonly Version fileVersion = new Version(((AssemblyFileVersionAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), true)[0]).Version);

        public static readonly string ProductVersion = fileVersion.ToString(2);

        public static readonly string ProductVersionWithBuildNumber = fileVersion.ToString(3);

        public static readonly string ProductVersionWithBuildAndRevisionNumber = fileVersion.ToString(4);

        public static readonly string InternalProductNameWithoutVersion = "Contoso Quick Connect";

        public static readonly string ManufacturerName = "Torritix Inc.";
    }


}
