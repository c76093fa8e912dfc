/*
 * Solution-wide constants for the product name, the manufacturer and version strings derived from
 * the executing assembly's file version.
 */
using System;
using System.Reflection;

namespace JalneBex
{
    internal static class SolutionWideGlobals
    {
        public const string ProgIdOrigin = "JalneBex4";

        private static Version fileVersion = new Version(((AssemblyFileVersionAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), true)[0]).Version);

        public static readonly String ProductVersion = fileVersion.ToString(2);
        public static readonly String ProductVersionWithBuildNumber = fileVersion.ToString(3);
        public static readonly String ProductVersionWithBuildAndRevisionNumber = fileVersion.ToString(4);

        public static readonly string InternalProductNameWithoutVersion = "Quick Connect";
        public static readonly string ManufacturerName = "Quest Software, Inc.";

        /// <summary>
        /// Static fields initialize in textual order, so this must stay below ProductVersion and
        /// InternalProductNameWithoutVersion to avoid reading null.
        /// </summary>
        public static readonly string InternalProductNameWithVersion = InternalProductNameWithoutVersion + " " + ProductVersion;
        public static readonly string RegistryFolderName = InternalProductNameWithVersion;
    }
}
