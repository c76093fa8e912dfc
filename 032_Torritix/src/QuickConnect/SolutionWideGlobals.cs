using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace Torritix.QuickConnect
{
    [ExcludeFromCodeCoverage]
    internal static class SolutionWideGlobals
    {
        /// <summary>
        /// Takes the first AssemblyFileVersionAttribute found; its string must parse as a Version.
        /// </summary>
        static readonly Version fileVersion = new Version(((AssemblyFileVersionAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), true)[0]).Version);

        public static readonly string ProductVersion = fileVersion.ToString(2); //major, minor
        public static readonly string ProductVersionWithBuildNumber = fileVersion.ToString(3); //major, minor, build
        public static readonly string ProductVersionWithBuildAndRevisionNumber = fileVersion.ToString(4);//major, minor, build, revision        
        public static readonly string InternalProductNameWithoutVersion = "FenveRio Quick Connect";
        public static readonly string ManufacturerName = "Torritix Inc.";
    }
}
