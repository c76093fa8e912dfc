namespace Torritix.QuickConnect
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;

    [ExcludeFromCodeCoverage]
    internal static class SolutionWideGlobals
    {
        /// <summary>
        /// Index 0 fails when no such attribute exists, and Version rejects malformed text; either
        /// failure surfaces at first use of any field in this class.
        /// </summary>
        private static readonly Version fileVersion = new Version(((AssemblyFileVersionAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), true)[0]).Version);
        public static readonly string ProductVersion = fileVersion.ToString(2);
        public static readonly string ProductVersionWithBuildNumber = fileVersion.ToString(3);
        public static readonly string ProductVersionWithBuildAndRevisionNumber = fileVersion.ToString(4);
        public static readonly string InternalProductNameWithoutVersion = "FenveRio Quick Connect";
        public static readonly string ManufacturerName = "Torritix Inc.";
    }
}
