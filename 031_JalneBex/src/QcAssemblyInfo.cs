using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace JalneBex
{
    /// <summary>Provides assembly (product) information for QuickConnect.</summary>
    [SuppressMessage( "Microsoft.Maintainability", "CA1506", Justification = "This is a library.")]
    internal static class QcAssemblyInfo
    {
        /// <summary>Origin of the product's ProgIds.</summary>
        public const string ProgIdOrigin = "JalneBex4";

        #region Version Related

        private static Version fileVersion = new Version (
            ((AssemblyFileVersionAttribute) (Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), true)[0])).Version
        );

        /// <summary>Product version, Major.Minor only.</summary>
        public static readonly string ProductVersion = fileVersion.ToString(2);
        /// <summary>Product version, Major.Minor.Build only.</summary>
        public static readonly string ProductVersionWithBuildNumber = fileVersion.ToString(3);
        /// <summary>Product version, Major.Minor.Build.Revision.</summary>
        public static readonly string ProductVersionWithBuildAndRevisionNumber = fileVersion.ToString(4);

        #endregion

        #region Name Related

        /// <summary>Internal "short" version of the product name.</summary>
        /// <example>Quick Connect.</example>
        public static readonly string InternalProductNameWithoutVersion = "Quick Connect";
        /// <summary>Product manufacturer's name.</summary>
        public static readonly string ManufacturerName = "Quest Software, Inc.";
        /// <summary>Internal "long" version of the product name.</summary>
        public static readonly string InternalProductNameWithVersion = InternalProductNameWithoutVersion + " " + ProductVersion;
        /// <summary>Registry folder name of the product.</summary>
        public static readonly string RegistryFolderName = InternalProductNameWithVersion;
        #endregion
    }
}
