/*
 * Holds product-wide constants, deriving three version strings from the executing assembly's
 * AssemblyFileVersion attribute when the class is first used.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.QuickConnect
{
    [ExcludeFromCodeCoverage]
    internal static class SolutionWideGlobals
    {
        /// <summary>
        /// Takes the first AssemblyFileVersionAttribute; if there is none, or its text is not a
        /// valid version, the exception fails the type initializer and every member becomes
        /// unusable.
        /// </summary>
        private static readonly Version fileVersion = new Version(
            ((System.Reflection.AssemblyFileVersionAttribute)
                System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(
                    typeof(System.Reflection.AssemblyFileVersionAttribute), 
                    true)[0]).Version);
        public static readonly string ProductVersion = fileVersion.ToString(2);
        public static readonly string ProductVersionWithBuildNumber = fileVersion.ToString(3);
        public static readonly string ProductVersionWithBuildAndRevisionNumber = fileVersion.ToString(4);
        public static readonly string InternalProductNameWithoutVersion = "Example Vendor Quick Connect";
        public static readonly string ManufacturerName = "Torritix Inc.";    
    }
}
