using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace Torritix.QuickConnect {
    [ExcludeFromCodeCoverage]
    internal static class SolutionWideGlobals {
        /// <summary>
        /// The assembly must carry an AssemblyFileVersion attribute, otherwise the cast yields null
        /// and type initialization fails. The attribute needs at least four parts for ToString(4)
        /// to succeed.
        /// </summary>
        static readonly Version fileVersion = new Version(

            (Attribute.GetCustomAttribute(
                Assembly.GetExecutingAssembly(),
                typeof(AssemblyFileVersionAttribute))
            as AssemblyFileVersionAttribute).Version);

        public static readonly string ProductVersion = fileVersion.ToString(2);
        public static readonly string ProductVersionWithBuildNumber = fileVersion.ToString(3);
        public static readonly string ProductVersionWithBuildAndRevisionNumber = fileVersion.ToString(4);

        public static readonly string InternalProductNameWithoutVersion = "Examplesoft Quick Connect";

        public static readonly string ManufacturerName = "Torritix Inc.";
    }
}
