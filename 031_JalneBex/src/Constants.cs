/*
 * Derives the product's version strings and naming constants from the executing assembly's file
 * version attribute, once, when the class is first used.
 */
using System;
using System.Reflection;

namespace JalneBex
{
    internal static class Constants
    {
        /// <summary>
        /// Indexing [0] throws if the assembly has no file version attribute, and the Version
        /// constructor throws on a malformed value.
        /// </summary>
        private static Version fileVersion = new Version(((AssemblyFileVersionAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), true)[0]).Version);

        public const string ProgIdOrigin = "JalneBex4";
        /// <summary>
        /// ToString(2), (3) and (4) keep the first two, three and four components of the version.
        /// </summary>
        public static readonly string ProductVersion = fileVersion.ToString(2);
        public static readonly string ProductVersionWithBuildNumber = fileVersion.ToString(3);
        public static readonly string ProductVersionWithBuildAndRevisionNumber = fileVersion.ToString(4);
        public static readonly string InternalProductNameWithoutVersion = "Quick Connect";
        public static readonly string ManufacturerName = "Example Vendor Ltd.";
        /// <summary>
        /// Static fields initialize in textual order, so this line must stay below both fields it
        /// concatenates, or it would read nulls.
        /// </summary>
        public static readonly string InternalProductNameWithVersion = InternalProductNameWithoutVersion + " " + ProductVersion;
        public static readonly string RegistryFolderName = InternalProductNameWithVersion;
    }
}
