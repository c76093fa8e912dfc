namespace Torritix.QuickConnect
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;

    /// <summary>
    /// This class is defined to exclude its members from the CodeCoverage report.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal static class SolutionWideGlobals
    {
        /// <summary>
        /// The file version.
        /// </summary>
        private static readonly Version fileVersion =
            new Version(((AssemblyFileVersionAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), true)[0]).Version);

        /// <summary>
        /// The product version.
        /// </summary>
        public static readonly string ProductVersion = fileVersion.ToString(2);

        /// <summary>
        /// The product version with build number.
        /// </summary>
        public static readonly string ProductVersionWithBuildNumber = fileVersion.ToString(3);

        /// <summary>
        /// The product version with build and revision number.
        /// </summary>
        public static readonly string ProductVersionWithBuildAndRevisionNumber = fileVersion.ToString(4);

        /// <summary>
        /// The internal product without version.
        /// </summary>
        public static readonly string InternalProductNameWithoutVersion = "Fabrikam Quick Connect";

        /// <summary>
        /// The manufacturer name.
        /// </summary>
        public static readonly string ManufacturerName = "Torritix Inc.";
    }
}
