/*
 * Builds product version and name strings once, during type initialization, from the executing
 * assembly's AssemblyFileVersionAttribute.
 */
using System;
using System.Reflection;

namespace JalneBex
{
    internal static class TransportConstants
    {
        public const string ProgIdOrigin = "JalneBex4";

        private static readonly Version fileVersion = new Version(
            ((AssemblyFileVersionAttribute)
                Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), true)[0]).
                Version);

        /// <summary>
        /// These give two, three and four components of the file version, so a.b.c.d yields "a.b",
        /// "a.b.c" and "a.b.c.d".
        /// </summary>
        public static readonly string ProductVersion = fileVersion.ToString(2);
        public static readonly string ProductVersionWithBuildNumber = fileVersion.ToString(3);

        public static readonly string ProductVersionWithBuildAndRevisionNumber = fileVersion.ToString(4);

        public static readonly string InternalProductNameWithoutVersion = "Quick Connect";
        public static readonly string ManufacturerName = "Northwind Labs";
        /// <summary>
        /// Static initializers run in textual order, so ProductVersion must stay declared above
        /// this line or it would still be null here.
        /// </summary>
        public static readonly string InternalProductNameWithVersion = InternalProductNameWithoutVersion + " " +
                                                                       ProductVersion;

        /// <summary>
        /// The folder name includes major.minor, so it changes whenever either of those changes.
        /// </summary>
        public static readonly string RegistryFolderName = InternalProductNameWithVersion;
    }
}
