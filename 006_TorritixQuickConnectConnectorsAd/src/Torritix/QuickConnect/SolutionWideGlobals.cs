using System;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.QuickConnect
{
    [ExcludeFromCodeCoverage]
    internal static class SolutionWideGlobals
    {
        #region Constructors

        static SolutionWideGlobals()
        {
            var fileVersion = new Version(((AssemblyFileVersionAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), true)[0]).Version);
            ProductVersion = fileVersion.ToString(2); // "x.x" is all we need to distinguish entire product versions.
            ProductVersionWithBuildNumber = fileVersion.ToString(3); // "x.x.x" representation of major, minor and build numbers - good to know build.
            ProductVersionWithBuildAndRevisionNumber = fileVersion.ToString(4);  // This is mostly convenient for us in troubleshooting. It shows entire Major.Minor.Build.Revision.
        }

        #endregion Constructors
        #region exported properties

        // convenient means of writing a file version for the entire product - we
        // typically only use 2.
        public static readonly string ProductVersion;
        public static readonly string ProductVersionWithBuildNumber;
        public static readonly string ProductVersionWithBuildAndRevisionNumber;

        public static readonly string InternalProductNameWithoutVersion = "Contoso Quick Connect";  // e.g., good for use in DLL description
        public static readonly string ManufacturerName = "Torritix Inc."; // e.g., good for use in DLL manufacturer name


        #endregion exported properties
    }
}
