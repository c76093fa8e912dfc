/*
 * Holds product name and version strings, computed once when the class is first used, from the
 * executing assembly's file version attribute.
 */
namespace Torritix.QuickConnect {
    #region Using

    using System;
    using System.Reflection;

    #endregion

    internal static class SolutionWideGlobals {
        /// <summary>
        /// Throws during type initialization if the attribute is missing; it must stay above the
        /// version strings, which read it in textual order.
        /// </summary>
        private static Version fileVersion = new Version( ( (AssemblyFileVersionAttribute) Assembly.GetExecutingAssembly().GetCustomAttributes( typeof( AssemblyFileVersionAttribute ), true )[ 0 ] ).Version );

        public static readonly String ProductVersion = SolutionWideGlobals.fileVersion.ToString( 2 );
        /// <summary>
        /// ToString with 3 or 4 throws if the file version has fewer parts.
        /// </summary>
        public static readonly String ProductVersionWithBuildNumber = SolutionWideGlobals.fileVersion.ToString( 3 );
        public static readonly String ProductVersionWithBuildAndRevisionNumber = SolutionWideGlobals.fileVersion.ToString( 4 );
        public static readonly String InternalProductNameWithoutVersion = "Northwind Quick Connect Express for Active Directory";
        public static readonly String ManufacturerName = "Torritix Inc.";
    }
}
