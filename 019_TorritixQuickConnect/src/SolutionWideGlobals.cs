/*
 * Exposes version strings derived once, during type initialisation, from the executing assembly's
 * file version attribute, along with fixed product and manufacturer names.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace Torritix.QuickConnect
{
    [ExcludeFromCodeCoverage]
#pragma warning disable S3963 // "static" fields should be initialized inline
    internal static class SolutionWideGlobals
#pragma warning restore S3963
    {
        static readonly System.Version fileVersion = new System.Version(
            (Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), true)[0] as
                AssemblyFileVersionAttribute).Version);

        public static readonly string ProductVersion = fileVersion.ToString(2);
        public static readonly string ProductVersionWithBuildNumber = fileVersion.ToString(3);
        public static readonly string ProductVersionWithBuildAndRevisionNumber = fileVersion.ToString(4);
        public static readonly string InternalProductNameWithoutVersion = "FenveRio Quick Connect";
        public static readonly string ManufacturerName = "Torritix Inc.";
    }
}
